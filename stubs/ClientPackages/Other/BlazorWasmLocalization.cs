// Stand-in for BlazorWasmLocalization: sets the app culture from the "blazorCulture" local-storage entry.
using System.Globalization;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace BlazorWasmLocalization.Extensions
{
    public static class WebAssemblyHostExtensions
    {
        public static void SetDefaultCulture(this WebAssemblyHost host, ISyncLocalStorageService localStorage)
        {
            var name = localStorage.GetItem<string>("blazorCulture");
            if (string.IsNullOrWhiteSpace(name)) return;
            try
            {
                var culture = new CultureInfo(name);
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            catch (CultureNotFoundException) { }
        }
    }
}
