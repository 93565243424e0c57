/*
 * Declares the Ad module's data-layer contracts on top of IDalBase; each adds only the operations
 * it needs beyond that base, and IIncome and IPosition add none.
 */
using System;
using System.Data;

namespace QuanoRen.AdModule.Dal
{
    public interface IAd : IDalBase
    {
        void Move(int from, int to);
        DataTable ListCpt(int page, int pageSize, string condition, string sort);
        int GetCptRecordCount(string condition);
    }

    public interface IClick : IDalBase
    {
        DataTable ListCpc(int page, int pageSize, string condition, string sort);
        int GetCpcRecordCount(string condition);
    }

    public interface IIncome : IDalBase
    {
    }

    public interface IPosition : IDalBase
    {
    }
}
