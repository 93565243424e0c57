// Example code-behind: a control of the Lib (013) showing the content language.
public partial class LanguageControl : QuanoRen.Lib.AdminUserControlBase
{
    public LanguageControl() : base("SystemModule/Language") { }
}
