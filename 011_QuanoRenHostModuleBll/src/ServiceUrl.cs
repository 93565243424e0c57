/*
 * Serves two operations on host order details. The first lists detail rows matching a host-expiry
 * condition, and the second clears one column on a detail row. ExecuteService first compares the
 * request's User-Agent header with EncryptPassword applied to the caller's IP address, and it
 * returns null without running anything when they differ. Both operations open an Order.Detail
 * object through Manager.CreateObject with rights checking off and dispose it when done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using QuanoRen;
using QuanoRen.HostModule.Dal;
using QuanoRen.HostModule.Order;

namespace QuanoRen.HostModule.Bll
{
    public class ServiceUrl : DbObjectBase, IServiceUrl
    {
        public ServiceUrl(int instanceID, string lang, bool checkRight, string database) :
            base(instanceID, lang, checkRight, database)
        {
        }

        #region IService Members

        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            // The config is created with rights checking off and loads the host server settings
            // before EncryptPassword is called.
            using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                config.GetHostServerSettings();
                string ip = string.Empty;
                if (context.Request.UserHostAddress == "127.0.0.1")
                {
                    // For a loopback caller, the first address returned for the local host name is
                    // encrypted in place of 127.0.0.1.
                    ip = config.EncryptPassword(System.Net.Dns.GetHostAddresses("")[0].ToString());
                }
                else
                {
                    ip = config.EncryptPassword(context.Request.UserHostAddress);
                }
                // The User-Agent must equal the encrypted address exactly, or the request ends
                // with a null result.
                if (context.Request.UserAgent != ip)
                { return null; }
            }
            string operation = context.Request.QueryString["Operation"];
            switch (operation)
            {
                case "ListExpiredHost":
                    returnValue = this.ListExpiredHost(Convert.ToDateTime(context.Request.QueryString["LastTime"]));
                    break;

                case "DeleteFromIIS":
                    this.DeleteFromIIS(Convert.ToInt32(context.Request.QueryString["ID"]));
                    break;

                default:
                    throw new Exception("lang_header_param");
            }

            return returnValue;
        }

        #endregion

        #region IServiceUrl Members

        public DataTable ListExpiredHost(DateTime lastTime)
        { 
            DataTable returnValue;
            using(IDetail orderDetail=(IDetail)this.Manager.CreateObject("Order.Detail",this.InstanceID,this.Lang,false))
            {
                // Selects rows where P1900_10_195 is 'Host', P1900_10_201 equals P1900_10_202,
                // P1900_10_198 lies strictly between lastTime and the current time, and
                // P1900_10_211 is not null. The times are wrapped in '#' delimiters, and paging is
                // -1, -1.
                string condition = "P1900_10_195='Host' AND P1900_10_201=P1900_10_202 AND P1900_10_198>#" + lastTime + "# AND P1900_10_198<#" + DateTime.Now + "# AND P1900_10_211 IS NOT NULL";
                returnValue=orderDetail.List(-1,-1,condition,null);
            }
            return returnValue;
        }

        public void DeleteFromIIS(int id)
        {
            using (IDetail orderDetail = (IDetail)this.Manager.CreateObject("Order.Detail", this.InstanceID, this.Lang, false))
            {
                // Setting P1900_10_211 to DBNull.Value makes the row fail the IS NOT NULL test in
                // ListExpiredHost, so it is not listed again.
                Dictionary<string, object> modify = new Dictionary<string, object>();
                modify["P1900_10_211"] = DBNull.Value;
                orderDetail.Modify(id, modify);
            }
        }

        #endregion
        private QuanoRen.HostModule.Dal.IServiceUrl Dal
        {
            get { return (QuanoRen.HostModule.Dal.IServiceUrl)this.DalBase; }
        }
    }
}
