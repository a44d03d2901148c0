/*
 * A WebClient whose requests accept gzip or deflate responses and decompress them. Each request
 * carries a user agent made of a fixed prefix and the application's product version. With HeadOnly
 * set, GET requests become five-second HEAD checks.
 */
using ExtractCore.Utility;
using System;
using System.Net;
using System.ComponentModel;

namespace App.WebService
{
    [DesignerCategory("Code")]
    public class GZipWebClient : WebClient
    {
        public bool HeadOnly { get; set; }
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            string productName = System.Windows.Forms.Application.ProductVersion;
            string agent = "talveVo " + productName;
            request.UserAgent = agent;
            // Only GET becomes HEAD, so a request sent with any other method keeps that method
            // even when HeadOnly is set.
            if (HeadOnly && request.Method == "GET")
            {
                request.Method = "HEAD";
                request.Timeout = 5 * 1000;
            }
            return request;
        }
    }
}
