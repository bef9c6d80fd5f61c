/// <summary>
/// Callbacks for download and install stages, with integer download progress and error text.
/// </summary>
public interface IInstallationListener
{
    void OnDownloadStart();
    void OnDownloadProgress(int value);
    void OnDownloadFinish();

    void OnInstallStart();
    void OnInstallProgress();
    void OnInstallFinish();

    void OnError(string error);
}
