/*
 * Serves two HTML pages and an icon that are built into the assembly as manifest resources. Each
 * handler sets the content type and copies the resource stream straight into the response. Any
 * failure, including a resource that cannot be read, is rethrown as an InternalServerError
 * HttpException, so EmbedIO sends status 500.
 */
namespace Obnevio.EmailArchive.EmbeddedServer.Controllers
{
    using EmbedIO;
    using EmbedIO.Routing;
    using EmbedIO.WebApi;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    public class StaticContentController : WebApiController
    {
        [Route(HttpVerbs.Get, "/OAuthConnection")]
        public async Task GetOAuthConnectionPage()
        {
            try
            {
                // The using block disposes the resource stream after it has been copied.
                using (var stream = GetOAuthConnectionPageView())
                {
                    Response.ContentType = "text/html";
                    await stream.CopyToAsync(Response.OutputStream);
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw HttpException.InternalServerError(ex.Message, ex);
            }
        }

        [Route(HttpVerbs.Get, "/callback")]
        public async Task GetAuthCallbackPage()
        {
            try
            {
                using (var stream = GetAuthCallbackPageView())
                {
                    Response.ContentType = "text/html";
                    await stream.CopyToAsync(Response.OutputStream);
                }
            }
            catch (Exception ex)
            {
                throw HttpException.InternalServerError(ex.Message, ex);
            }
        }

        [Route(HttpVerbs.Get, "/EAIcon")]
        public async Task GetEAIcon()
        {
            try
            {
                using (var stream = GetEAIconResource())
                {
                    // The icon is sent as image/x-icon.
                    Response.ContentType = "image/x-icon";
                    await stream.CopyToAsync(Response.OutputStream);
                }
            }
            catch (Exception ex)
            {
                throw HttpException.InternalServerError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Helper method for loading the embedded view.
        /// </summary>
        private Stream GetOAuthConnectionPageView()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceName = "Obnevio.EmailArchive.EmbeddedServer.Views.OAuthConnection.html";
            // The name is the default namespace plus the folder path and the file name. If it
            // matches no embedded resource, the call returns null, the copy then throws, and the
            // request ends with status 500.
            return assembly.GetManifestResourceStream(resourceName)!;
        }

        private Stream GetAuthCallbackPageView()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceName = "Obnevio.EmailArchive.EmbeddedServer.Views.Callback.html";
            return assembly.GetManifestResourceStream(resourceName)!;
        }

        /// <summary>
        /// Helper method for loading the embedded resource.
        /// </summary>
        private Stream GetEAIconResource()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceName = "Obnevio.EmailArchive.EmbeddedServer.Views.EAIcon.ico";
            return assembly.GetManifestResourceStream(resourceName)!;
        }
    }
}
