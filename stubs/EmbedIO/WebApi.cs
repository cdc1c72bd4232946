// Stands in for EmbedIO (web server package, not served here): Web API controllers whose methods
// are bound to routes by attributes, and the parameter attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using EmbedIO.Routing;
using Newtonsoft.Json;

namespace EmbedIO.Routing
{
    /// <summary>
    /// Binds a controller method to a verb and a route below the module's base route; "{name}"
    /// segments fill the method parameters of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }

        public HttpVerbs Verb { get; }

        public string Route { get; }
    }
}

namespace EmbedIO.WebApi
{
    /// <summary>
    /// The parameter is read from the request body as JSON.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class JsonDataAttribute : Attribute
    {
    }

    /// <summary>
    /// The parameter is read from the query string; a missing required field answers 400.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class QueryFieldAttribute : Attribute
    {
        public QueryFieldAttribute(string fieldName, bool badRequestIfMissing = false)
        {
            FieldName = fieldName;
            BadRequestIfMissing = badRequestIfMissing;
        }

        public string FieldName { get; }

        public bool BadRequestIfMissing { get; }
    }

    /// <summary>
    /// Base of controllers; a new one serves each request.
    /// </summary>
    public abstract class WebApiController
    {
        public IHttpContext HttpContext { get; internal set; }

        protected HttpListenerResponse Response => HttpContext.Response;
    }

    /// <summary>
    /// Runs the controller method whose route attribute matches the verb and path.
    /// </summary>
    public class WebApiModule : WebModuleBase
    {
        private readonly List<(Type Controller, MethodInfo Method, RouteAttribute Route)> _routes = new List<(Type, MethodInfo, RouteAttribute)>();

        public WebApiModule(string baseRoute)
            : base(baseRoute)
        {
        }

        public override bool IsFinalHandler => false;

        public WebApiModule WithController<TController>()
            where TController : WebApiController, new()
        {
            foreach (MethodInfo method in typeof(TController).GetMethods())
            {
                foreach (RouteAttribute route in method.GetCustomAttributes<RouteAttribute>())
                {
                    _routes.Add((typeof(TController), method, route));
                }
            }
            return this;
        }

        protected override async Task OnRequestAsync(IHttpContext context)
        {
            var httpContext = (HttpContext)context;
            foreach (var (controllerType, method, route) in _routes)
            {
                Dictionary<string, string> values = Match(route.Route, httpContext.RequestedPath);
                if (values == null || !string.Equals(route.Verb.ToString(), context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                httpContext.IsHandled = true;
                var controller = (WebApiController)Activator.CreateInstance(controllerType);
                controller.HttpContext = context;
                object[] arguments = method.GetParameters().Select(p => Bind(p, context, values)).ToArray();
                await ((Task)method.Invoke(controller, arguments)).ConfigureAwait(false);
                return;
            }
        }

        /// <summary>
        /// The route values when the path matches the route, else null.
        /// </summary>
        private static Dictionary<string, string> Match(string route, string path)
        {
            string[] routeSegments = route.Trim('/').Split('/');
            string[] pathSegments = path.Trim('/').Split('/');
            if (routeSegments.Length != pathSegments.Length)
            {
                return null;
            }
            var values = new Dictionary<string, string>();
            for (int i = 0; i < routeSegments.Length; i++)
            {
                if (routeSegments[i].StartsWith("{") && routeSegments[i].EndsWith("}"))
                {
                    values[routeSegments[i].Substring(1, routeSegments[i].Length - 2)] = Uri.UnescapeDataString(pathSegments[i]);
                }
                else if (routeSegments[i] != pathSegments[i])
                {
                    return null;
                }
            }
            return values;
        }

        private static object Bind(ParameterInfo parameter, IHttpContext context, Dictionary<string, string> values)
        {
            if (parameter.GetCustomAttribute<JsonDataAttribute>() != null)
            {
                using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    return JsonConvert.DeserializeObject(reader.ReadToEnd(), parameter.ParameterType);
                }
            }
            var query = parameter.GetCustomAttribute<QueryFieldAttribute>();
            string value = query != null ? context.Request.QueryString[query.FieldName] : values.TryGetValue(parameter.Name, out string routeValue) ? routeValue : null;
            if (value == null && query != null && query.BadRequestIfMissing)
            {
                throw new HttpException(400, $"Missing query field {query.FieldName}");
            }
            return value == null || parameter.ParameterType == typeof(string) ? value : Convert.ChangeType(value, parameter.ParameterType);
        }
    }
}
