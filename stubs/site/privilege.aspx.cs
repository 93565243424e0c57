// Example code-behind: the privilege list of the Lib (013) as a page of the sample site.
using System.Collections.Generic;
using System.Data;
using QuanoRen.SystemModule.Module;

public partial class PrivilegePage : QuanoRen.Lib.SystemModule.Privilege.List
{
    public PrivilegePage() : base("SystemModule/Privilege/List") { }

    /// <summary>The operations of one object of ObjectTable.</summary>
    protected DataTable Operations(DataRow record)
    {
        using (IOperation operation = (IOperation)Manager.CreateObject("Module.Operation", InstanceID, ContentLang, false))
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["P2131_8_97"] = record["P2131_6_102"];
            return operation.List(-1, -1, parameters, null);
        }
    }
}
