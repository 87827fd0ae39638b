/*
 * Builds a keep-alive-aware request and returns the connection object that carries its response.
 * Create hands back the previous request when its response said keep-alive, its socket is still
 * connected and the host matches, so a second call to GetResponse reuses that socket. Otherwise a
 * new request is built. GetResponse then connects if needed, sends, and reads only the header.
 */
using System;
using System.Net;
using System.Threading;
using DocSharer.Web.Basic;

namespace DocSharer.Web.Basic
{
	public class MyWebRequest
	{
        public int                Timeout = 0;          //超时设定
        public WebHeaderCollection Headers = null;      //标头设定
		public string              Header = null;		//标头设定
		public Uri                 RequestUri = null;	//请求地址
		public string              Method = "GET";		//请求方式:GET|POST
		public MyWebResponse       response = null;
		public bool				KeepAlive = false;

		public MyWebRequest(Uri uri, bool bKeepAlive)
		{
			Headers = new System.Net.WebHeaderCollection();
			RequestUri = uri;
			Headers["Host"] = uri.Host;
			KeepAlive = bKeepAlive;
			
			if ( KeepAlive )
			{
    			Headers["Connection"] = "Keep-Alive";
			}

			Method = "GET";
		}

		/// <summary>
		/// Example: a request to host A whose response kept host A's socket open is reused for
		/// another path on A, with only RequestUri changed; a request to host B gets a fresh
		/// object.
		/// </summary>
		public static MyWebRequest Create(Uri uri, MyWebRequest AliveRequest, bool bKeepAlive)
		{
			if ( bKeepAlive && 
				AliveRequest != null &&
				AliveRequest.response != null &&
				AliveRequest.response.KeepAlive &&
				AliveRequest.response.socket.Connected &&
				AliveRequest.RequestUri.Host == uri.Host )
			{
				AliveRequest.RequestUri = uri;
				return AliveRequest;
			}
			
			return new MyWebRequest(uri, bKeepAlive);
		}
		
		public MyWebResponse GetResponse()
		{
			// A new connection is made only when there is none or the old socket dropped, so
			// Timeout is applied at connect time and a later change has no effect on a reused
			// socket.
			if ( response == null || response.socket==null || !response.socket.Connected )
			{
				response        = new MyWebResponse();
			    response.Connect(this);
			    response.SetTimeout(Timeout);
			}
			
			response.SendRequest(this);
		    response.ReceiveHeader();
		    
		    return response;
		}
	}
}
