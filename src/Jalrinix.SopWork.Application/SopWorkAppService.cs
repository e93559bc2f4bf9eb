/*
 * Base for the module's application services, giving every subclass its localization resource and
 * object-mapper context.
 */
using Jalrinix.SopWork.Localization;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork;

public abstract class SopWorkAppService : ApplicationService
{
    protected SopWorkAppService()
    {
        LocalizationResource = typeof(SopWorkResource);
        ObjectMapperContext = typeof(SopWorkApplicationModule);
    }
}
