// Namespaces that files import but in which this checkout declares nothing.

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Helpers { }

namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Exceptions { }

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common.Exceptions { }

namespace Pelmerel.Dashboard.Domain.QueryEngine.Common.Extensions.System { }

// An earlier name of QueryService.Model, still imported by the query classes.
namespace Pelmerel.Dashboard.Domain.QueryEngine.SearchQueryService.Model { }
