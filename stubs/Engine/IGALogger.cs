// Stand-in for the logger interface of the analytics SDK, which GAEmptyLogger implements.
public interface IGALogger
{
    void log(string data);
    void logStartRequest(string url);
    void logSuccessfulRequest(string url);
    void logFailedRequest(string url, string error);
}
