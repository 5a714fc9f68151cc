/*
 * Namespaces that files import but take nothing from.
 */
namespace Welratra.Extensions { }
namespace Welratra.Context { }
namespace Welratra.Tuner.Components { }
namespace Welratra.UI.Feed { }
namespace Welratra.UI.Common { }
namespace Welratra.RestClients.Gateway.Tuneable { }
namespace Welratra.ExceptionHandler { }
namespace Welratra.Component.SRDebugging { }
namespace Welratra.BusinessLogic.Branch { }
namespace Welratra.Model.Profile { }
namespace Norvanor.Extensions { }
namespace Norvanor.Welratra.Components { }
namespace Framework.Common.Util { }
namespace Framework.Controllers.Managers { }
namespace Framework.Log { }
namespace WelratraFoundation { }
