// The GuestBook module's data interfaces: IDalBase and the members beyond it that the business objects call.
namespace QuanoRen.GuestBookModule.Dal
{
    public interface IGuestBook : IDalBase
    {
        void HtmlEncode();
    }

    public interface ICategory : IDalBase
    {
        void Move(int from, int to);
    }

    public interface ISex : IDalBase
    {
    }
}
