/*
 * Rejects a request with 401 unless the startup-computed link, data-directory and toolbox-license
 * flags are all true. It reads the singleton registered in Program, so these flags are fixed for
 * the process's lifetime.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;
using SYRORIX.TaskScheduler.Plugins;
using System.Web.Http.Filters;

namespace SYRORIX.TaskScheduler.Filters;
public class LicenseFilter : AuthorizationFilterAttribute, Microsoft.AspNetCore.Mvc.Filters.IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var sdsDateService = (SDS2InitService)context.HttpContext.RequestServices.GetService(typeof(SDS2InitService));

        var sdsData = sdsDateService.GetData();

        if (!sdsData.IsLinked || !sdsData.DataDirIsOpen || !sdsData.HasToolBoxLicense)
        {
            context.Result = new UnauthorizedResult();
        }
    }
}
