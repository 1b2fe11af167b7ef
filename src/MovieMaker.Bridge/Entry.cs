using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MovieMaker.Bridge.Models;

namespace MovieMaker.Bridge
{
    /// <summary>
    /// Routes a request path "Module.Method" to the handler registered for "Module".
    /// </summary>
    public class Entry
    {
        private readonly Dictionary<string, Func<string, RequestEntity, ResponseEntity>> handlers =
            new Dictionary<string, Func<string, RequestEntity, ResponseEntity>>();

        public static Entry Instance { get; } = new Entry();

        /// <summary>
        /// Registers the handler for a module; it gets the method name (the part after the first '.') and the request.
        /// </summary>
        public void Register(string module, Func<string, RequestEntity, ResponseEntity> handler)
        {
            handlers[module] = handler;
        }

        public ResponseEntity CallApi(RequestEntity request)
        {
            string path = request?.Path ?? string.Empty;
            int dot = path.IndexOf('.');
            string module = dot < 0 ? path : path.Substring(0, dot);
            string method = dot < 0 ? string.Empty : path.Substring(dot + 1);
            if (!handlers.TryGetValue(module, out var handler))
            {
                return new ResponseEntity { Code = 0, Msg = $"No handler registered for module '{module}' (path '{path}')." };
            }
            return handler(method, request);
        }

        public Task<ResponseEntity> CallApiAsync(RequestEntity request)
        {
            return Task.FromResult(CallApi(request));
        }
    }
}
