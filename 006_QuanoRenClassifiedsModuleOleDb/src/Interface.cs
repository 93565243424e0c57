/*
 * Declares the Classifieds module's data contracts on IDalBase; they add ordering operations and,
 * for IInfo, hit counting and Replace, while IComment adds nothing.
 */
namespace QuanoRen.ClassifiedsModule.Dal
{
    public interface ICategory : IDalBase
    {
        void Move(int from, int to);
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
    }

    public interface IComment : IDalBase
    {
    }

    public interface IInfo : IDalBase
    {
        void MoveRecommend(int from, int to);
        void MoveHold(int from, int to);
        void IncrementHitCount(int id);
        int GetHitCount(int id);
        void Replace(string property, string from, string to);
    }

    public interface IRegion : IDalBase
    {
        void Move(int from, int to);
    }
}
