// Example code-behind: a member page of the Lib (013), served to any signed-in user.
public partial class MemberPage : QuanoRen.Lib.MemberPageBase
{
    public MemberPage() : base("MemberModule/Home") { }
}
