/*
 * Binds a Stream action parameter to the request body by handing MVC the body itself. For any
 * other parameter type, returning null lets MVC try the next provider.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Ixdalin.Trs.WebApp.Host.Binders
{
    /// <summary>
    /// Binds a Stream action parameter to the raw request body.
    /// </summary>
    public class StreamBinderProvider : IModelBinderProvider
    {
        public IModelBinder GetBinder(ModelBinderProviderContext context)
            => context.Metadata.ModelType == typeof(Stream) ? new StreamBinder() : null;

        private class StreamBinder : IModelBinder
        {
            public Task BindModelAsync(ModelBindingContext bindingContext)
            {
                // Nothing is read or copied, so the action reads the live body itself.
                bindingContext.Result = ModelBindingResult.Success(bindingContext.HttpContext.Request.Body);
                return Task.CompletedTask;
            }
        }
    }
}
