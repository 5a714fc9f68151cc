/*
 * A place that usage events go: Send queues or forwards one, Flush sends what is queued.
 */
namespace Welratra.Analytics {
    public interface ILoggingService {
        void Init();
        void Send(LogEvent logevent);
        void Flush();
    }
}
