using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace PasswordPolicyCL.Tests
{
    /// <summary>
    /// Opens pages of the served web root and posts their forms back as a browser does: with the
    /// page's hidden fields and the session cookie, following redirects.
    /// </summary>
    public class Browser
    {
        readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        public Uri Address;
        public string Page;

        public void Open(string path)
        {
            Read(client.GetAsync(new Uri(new Uri(ConfigurationManager.AppSettings["WebAddress"]), path)).Result);
        }

        /// <summary>Clicks the named button, with the given pairs of field name and value.</summary>
        public void Click(string button, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match hidden in Regex.Matches(Page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            form[button] = Regex.Match(Page, "name=\"" + button + "\" value=\"([^\"]*)\"").Groups[1].Value;
            for (int index = 0; index < fields.Length; index += 2)
            {
                form[fields[index]] = fields[index + 1];
            }
            string action = WebUtility.HtmlDecode(Regex.Match(Page, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
            Read(client.PostAsync(new Uri(Address, action), new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>The text of the element with this id.</summary>
        public string Text(string id)
        {
            return WebUtility.HtmlDecode(Regex.Match(Page, "id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value);
        }

        void Read(HttpResponseMessage response)
        {
            Address = response.RequestMessage.RequestUri;
            Page = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, Page);
        }
    }
}
