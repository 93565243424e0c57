namespace QuanoRen.HostModule.OleDb
{
    public partial class ServiceUrl :
        OleDbBase, global::QuanoRen.HostModule.Dal.IServiceUrl
    {
    }
}
