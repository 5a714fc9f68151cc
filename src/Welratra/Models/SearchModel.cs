/*
 * Searches the catalogue for clips, shows and publishers by name; a new search cancels the one under way.
 * OnFindResponse gets the clips found, and the shows and publishers found (both tunables).
 */
using System.Linq;
using UnityEngine.Events;

namespace Welratra
{
    public class SearchModel
    {
        public UnityAction<Clip[], Tunable[]> OnFindResponse;

        private IGateWayRequest m_Request;

        public void Find(string text)
        {
            m_Request?.CancelRequest();
            m_Request = ContextService.SearchCatalogByName<ContextService.SearchByNameResponse, Error>(
                LoginManager.Instance.currentCredentials.id ?? 0, text,
                new[] { ContextService.SearchTypes.clip, ContextService.SearchTypes.publisher, ContextService.SearchTypes.show },
                OnRequestComplete);
        }

        private void OnRequestComplete(GateWayRequestStatus status, ContextService.SearchByNameResponse response, Error error)
        {
            m_Request = null;
            if (status == GateWayRequestStatus.OK)
            {
                OnFindResponse?.Invoke(response.clips, response.shows.Concat(response.publishers).ToArray());
            }
        }
    }
}
