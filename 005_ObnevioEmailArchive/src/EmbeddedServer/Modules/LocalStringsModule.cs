/*
 * Serves localized text over HTTP. Each request's key query value is looked up in the assembly's
 * embedded resource set, and the match is written back as UTF-8 plain text; when no entry exists,
 * a 404 is sent that carries the key itself.
 */
using EmbedIO;
using Obnevio.EmailArchive.EmbeddedServer.Controllers;
using Obnevio.EmailArchive.Models;
using System;
using System.ComponentModel.Design;
using System.Dynamic;
using System.Resources;
using System.Text;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.EmbeddedServer.Modules
{
    public class LocalStringsModule : WebModuleBase
    {
        private readonly ResourceManager _resourceManager;

        public LocalStringsModule() : base("/strings")
        {
            _resourceManager =
                new ResourceManager("Obnevio.EmailArchive.Resources.LocalResources", typeof(LocalStringsModule).Assembly);
        }

        /// <summary>
        /// Marking the module final ends the request here instead of passing it on to later
        /// modules.
        /// </summary>
        public override bool IsFinalHandler => true;

        protected override async Task OnRequestAsync(IHttpContext context)
        {
            string key = context.Request.QueryString["key"];
            // A request without a key parameter passes null here, which ResourceManager.GetString
            // rejects with an exception.
            string localizedString = _resourceManager.GetString(key);

            if(localizedString != null)
            {
                await context.SendStringAsync(localizedString, "text/plain", Encoding.UTF8);
            }
            else
            {
                context.Response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
                await context.SendStringAsync(key, "text/plain", Encoding.UTF8);
            }
        } 
    }
}
