/*
 * Holds the connection settings for the POS service, the stock service, the newer stock service
 * and the reservation service, and gets an OAuth password-grant token for each of the first three.
 * All members are static and shared by the whole process. The Init methods overwrite the settings.
 * The GetXToken methods cache the last token they got in POSToken, StockToken or StockTokenNew. A
 * cached token is reused until its ExpireOn passes or force is set; otherwise a new one is
 * requested through PasswordGrant, and the matching organisation list in OrgInfo is reloaded.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;

namespace bradaLin
{
    public class Api
    {
        /// <summary>
        /// Cached tokens. Each stays null until its Get method first receives a token, and keeps
        /// its previous value after a failed request.
        /// </summary>
        public static TokenInfo StockToken = null;
        public static TokenInfo StockTokenNew = null;
        public static TokenInfo POSToken = null;
        #region Login Data

        /// <summary>
        /// Defaults used until the matching Init method replaces them. The server values are the
        /// base URLs of the RestClient that each request creates.
        /// </summary>
        public static String PosSerwer = "https://demo.pos.example";
        public static String PosEmail = "integration@pos.example";
        public static String PosPassword = "<POS_PASSWORD>";
        public static string PosClientId = "<POS_CLIENT_ID>";
        public static string PosClientSecret = "<POS_CLIENT_SECRET>";
        public static int PosOrgId = 219;

        public static String StockSerwer = "https://demostock.pos.example";
        public static String StockEmail = "integration@pos.example";
        public static String StockPassword = "<STOCK_PASSWORD>";
        public static string StockClientId = "<STOCK_CLIENT_ID>";
        public static string StockClientSecret = "<STOCK_CLIENT_SECRET>";
        public static int StockOrgId = 108;

        public static string StockNewSerwer = "https://newdemostock.pos.example/";
        public static string StockNewEmail = "integration@pos.example";
        public static string StockNewPassword = "<STOCK_NEW_PASSWORD>";
        public static string StockNewClientId = "<STOCK_NEW_CLIENT_ID>";
        public static string StockNewClientSecret = "<STOCK_NEW_CLIENT_SECRET>";

        /// <summary>
        /// The reservation settings are only held here; InitReservation replaces both.
        /// </summary>
        public static String ReservationSerwer = "http://reservation.pos.example/";
        public static String ReservationApiKey = "<RESERVATION_API_KEY>";
        #endregion




        /// <summary>
        /// Overwrites the POS settings but leaves POSToken cached. A token got with the old
        /// settings is returned until it expires, unless GetPOSToken is called with force set.
        /// </summary>
        public static void InitPOS(String serwer,String email,String password,string ClientId,string ClientSecret,int orgId)
        {
            Api.PosSerwer = serwer;
            Api.PosEmail = email;
            Api.PosPassword = password;
            Api.PosClientId = ClientId;
            Api.PosClientSecret = ClientSecret;
            PosOrgId = orgId;
        }
        public static void InitStock(String serwer, String email, String password, string ClientId, string ClientSecret, int orgId)
        {
            Api.StockSerwer = serwer;
            Api.StockEmail = email;
            Api.StockPassword = password;
            Api.StockClientId = ClientId;
            Api.StockClientSecret = ClientSecret;
            StockOrgId = orgId;
        }
        /// <summary>
        /// Unlike the other two services, the newer stock service takes no organisation id.
        /// </summary>
        public static void InitStockNew(String serwer, String email, String password, string ClientId, string ClientSecret)
        {
            Api.StockNewSerwer = serwer;
            Api.StockNewEmail = email;
            Api.StockNewPassword = password;
            Api.StockNewClientId = ClientId;
            Api.StockNewClientSecret = ClientSecret;
        }
        public  static void InitReservation(String serwer,String api)
        {
            Api.ReservationSerwer = serwer;
            Api.ReservationApiKey = api;
        }
        /// <summary>
        /// Returns the cached token while it is unexpired and force is false; force always leads to
        /// a new request.
        /// </summary>
        public static TokenInfo GetPOSToken(bool force = false)
        {
            if (POSToken != null && !force && DateTime.Now < POSToken.ExpireOn)
            {
                return POSToken;
            }

            var client = new RestClient(Api.PosSerwer);

            var request = PasswordGrant(Api.PosClientId, Api.PosClientSecret, Api.PosEmail, Api.PosPassword);
            // Execute deserialises the JSON reply into TokenInfo. When the call fails or the body
            // does not map, Data is null, the cached token is left as it was and null is returned.
            var queryResult = client.Execute<TokenInfo>(request);
            var d = queryResult.Data;
            if (d != null)
            {
                POSToken = d;
                // The new token is stored and updateExpire is run on it before the organisations
                // are reloaded. Organisations are loaded only for a new token, never on a cache
                // hit.
                POSToken.updateExpire();
                OrgInfo.GetPosOrganizations();
            }
            return d;
        }
        public static TokenInfo GetStockToken(bool force = false)
        {
            if (StockToken != null && !force && DateTime.Now < StockToken.ExpireOn)
            {
                return StockToken;
            }




            var client = new RestClient(Api.StockSerwer);

            var request = PasswordGrant(Api.StockClientId, Api.StockClientSecret, Api.StockEmail, Api.StockPassword);
            var queryResult = client.Execute<TokenInfo>(request);
            var d = queryResult.Data;
            if (d != null)
            {
                StockToken = d;
                StockToken.updateExpire();
                // Same sequence as GetPOSToken, against the stock server and its organisation
                // list.
                OrgInfo.GeStockOrganizations();
            }
            return d;
        }
        /// <summary>
        /// Same cache-or-request pattern for the newer stock service, which reloads its
        /// organisations through OrgInfo.GeStockNewOrganizations.
        /// </summary>
        public static TokenInfo GetStockTokenNew(bool force = false)
        {
            if (StockTokenNew != null && !force && DateTime.Now < StockTokenNew.ExpireOn)
            {
                return StockTokenNew;
            }
            var client = new RestClient(Api.StockNewSerwer);

            var request = PasswordGrant(Api.StockNewClientId, Api.StockNewClientSecret, Api.StockNewEmail, Api.StockNewPassword);
            var queryResult = client.Execute<TokenInfo>(request);
            var d = queryResult.Data;
            if (d != null)
            {
                StockTokenNew = d;
                StockTokenNew.updateExpire();
                OrgInfo.GeStockNewOrganizations();
            }
            return d;
        }

        /// <summary>
        /// The token request of every service. Credentials travel form-encoded in the body of a
        /// POST, so they stay out of URLs and logs, and characters such as '&amp;', '#' or '+' in a
        /// password reach the service as they are.
        /// </summary>
        private static RestRequest PasswordGrant(string clientId, string clientSecret, string username, string password)
        {
            // The relative path is joined to the client's base URL, and the five parameters are
            // the fields of a password grant.
            var request = new RestRequest("/oauth/token", Method.POST);
            request.AddParameter("client_id", clientId).AddParameter("client_secret", clientSecret).AddParameter("grant_type", "password").AddParameter("username", username).AddParameter("password", password);
            return request;
        }
    }
}
