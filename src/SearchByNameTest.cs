/*
 * Sends a catalog name search each time the input field's text changes, but only while a session
 * exists. On start it subscribes to session changes and then attaches or detaches the text
 * listener to follow them. Each keystroke cancels the pending request before starting a new one,
 * so at most one request is in flight. Successful results are only written to the log.
 */
using Framework.UI;
using WelratraFoundation;
using UnityEngine;
using UnityEngine.UI;

public class SearchByNameTest : UIView
{
  IGateWayRequest m_GateWayRequest;
  InputField m_InputField;

  void Start ()
  {
    Singleton<SessionManager>.Instance.AddListenerCurrentSessionChanged(OnCurrentSessionChanged);
    m_InputField = GetComponent<InputField>();
  }

  void OnCurrentSessionChanged(Session session)
  {
    if (session == null)
    {
      m_InputField.onValueChanged.RemoveListener(OnTextChanged);
      DisposeCurrentRequest();
      return;
    }
    
    m_InputField.onValueChanged.AddListener(OnTextChanged);
  }

  void OnTextChanged(string text)
  {
    DisposeCurrentRequest();
    // A missing credentials id is sent as 0. The search covers the clip, publisher and show types.
    m_GateWayRequest = ContextService.SearchCatalogByName<ContextService.SearchByNameResponse, Error>(
      LoginManager.Instance.currentCredentials.id ?? 0, text,
      new ContextService.SearchTypes[] {
        ContextService.SearchTypes.clip,
        ContextService.SearchTypes.publisher,
        ContextService.SearchTypes.show
      },
      OnRequestComplete);
  }

  void DisposeCurrentRequest()
  {
    if (m_GateWayRequest != null)
    {
      m_GateWayRequest.CancelRequest();
      m_GateWayRequest = null;
    }
  }

  void OnRequestComplete(GateWayRequestStatus status, ContextService.SearchByNameResponse response, Error error)
  {
    if (status == GateWayRequestStatus.OK)
    {
      var log = "Search results Clips";
      foreach (var clip in response.clips)
        log += clip.title + "\n";
      Debug.Log(log);
      log = "Search results Shows";
      foreach (var show in response.shows)
        log += show.branchId + "\n";
      Debug.Log(log);
    }
  }
}
