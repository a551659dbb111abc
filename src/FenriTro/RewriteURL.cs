/*
 * Registers an HTTP module that attaches an empty handler to each request's BeginRequest event, so
 * requests pass through unchanged.
 */
using System;
using System.Web;

namespace FenriTro
{
	public class RewriteURL : IHttpModule 
	{
		public void Init(HttpApplication Appl)
		{
			
			// The handler runs at the start of every request served by this application.
			Appl.BeginRequest += new EventHandler(this.Rewrite_BeginRequest);
		}
		public void Dispose(){}

		public void Rewrite_BeginRequest(Object sender, EventArgs args)
		{
		}	

	}
}
