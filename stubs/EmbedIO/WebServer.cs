// Stands in for EmbedIO (web server package, not served here): WebServer, modules, the request
// context and its send helpers, over System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using EmbedIO.WebApi;
using Newtonsoft.Json;

namespace EmbedIO
{
    public enum HttpVerbs
    {
        Delete,
        Get,
        Post,
        Put
    }

    /// <summary>
    /// One request and its response.
    /// </summary>
    public interface IHttpContext
    {
        HttpListenerRequest Request { get; }

        HttpListenerResponse Response { get; }
    }

    internal class HttpContext : IHttpContext
    {
        public HttpContext(HttpListenerContext context)
        {
            Request = context.Request;
            Response = context.Response;
        }

        public HttpListenerRequest Request { get; }

        public HttpListenerResponse Response { get; }

        /// <summary>
        /// The path below the base route of the module that handles the request.
        /// </summary>
        internal string RequestedPath { get; set; }

        internal bool IsHandled { get; set; }
    }

    /// <summary>
    /// Thrown by handlers to answer with a status code and the message as text.
    /// </summary>
    public class HttpException : Exception
    {
        public HttpException(int statusCode, string message = null, object data = null)
            : base(message, data as Exception)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public static HttpException InternalServerError(string message = null, object data = null)
        {
            return new HttpException(500, message, data);
        }
    }

    /// <summary>
    /// A handler of the requests under its base route.
    /// </summary>
    public abstract class WebModuleBase
    {
        protected WebModuleBase(string baseRoute)
        {
            BaseRoute = baseRoute.TrimEnd('/') + "/";
        }

        public string BaseRoute { get; }

        /// <summary>
        /// True when requests under the base route go to no later module.
        /// </summary>
        public abstract bool IsFinalHandler { get; }

        protected abstract Task OnRequestAsync(IHttpContext context);

        internal Task HandleRequestAsync(IHttpContext context)
        {
            return OnRequestAsync(context);
        }
    }

    /// <summary>
    /// Serves one URL prefix and hands each request to the first module whose base route holds it.
    /// </summary>
    public class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<WebModuleBase> _modules = new List<WebModuleBase>();

        public WebServer(string urlPrefix)
        {
            _listener.Prefixes.Add(urlPrefix.TrimEnd('/') + "/");
        }

        public WebServer WithWebApi(string baseRoute, Action<WebApiModule> configure)
        {
            var module = new WebApiModule(baseRoute);
            configure(module);
            return WithModule(null, module);
        }

        public WebServer WithModule(string name, WebModuleBase module)
        {
            _modules.Add(module);
            return this;
        }

        /// <summary>
        /// Starts listening before it returns and serves until disposed.
        /// </summary>
        public async Task RunAsync()
        {
            _listener.Start();
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                _ = HandleAsync(new HttpContext(context));
            }
        }

        private async Task HandleAsync(HttpContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/') + "/";
                foreach (WebModuleBase module in _modules)
                {
                    if (path.StartsWith(module.BaseRoute, StringComparison.Ordinal))
                    {
                        context.RequestedPath = "/" + path.Substring(module.BaseRoute.Length).TrimEnd('/');
                        await module.HandleRequestAsync(context).ConfigureAwait(false);
                        if (context.IsHandled || module.IsFinalHandler)
                        {
                            context.IsHandled = true;
                            break;
                        }
                    }
                }
                if (!context.IsHandled)
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                ex = (ex as System.Reflection.TargetInvocationException)?.InnerException ?? ex;
                context.Response.StatusCode = (ex as HttpException)?.StatusCode ?? 500;
                await context.SendStringAsync(ex.Message, "text/plain", Encoding.UTF8).ConfigureAwait(false);
            }
            finally
            {
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Writing the response body.
    /// </summary>
    public static class HttpContextExtensions
    {
        public static async Task SendStringAsync(this IHttpContext context, string content, string contentType, Encoding encoding)
        {
            context.Response.ContentType = $"{contentType}; charset={encoding.WebName}";
            byte[] bytes = encoding.GetBytes(content);
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        /// <summary>
        /// The object as JSON (Json.NET).
        /// </summary>
        public static Task SendDataAsync(this IHttpContext context, object data)
        {
            return context.SendStringAsync(JsonConvert.SerializeObject(data), "application/json", Encoding.UTF8);
        }

        /// <summary>
        /// A UTF-8 writer on the response body; disposing it ends the body.
        /// </summary>
        public static TextWriter OpenResponseText(this IHttpContext context)
        {
            return new StreamWriter(context.Response.OutputStream, new UTF8Encoding(false));
        }
    }
}
