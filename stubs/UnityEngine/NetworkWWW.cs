// Stand-in for the Unity engine: WWW, a real HTTP GET in the background (HttpClient, honours HttpClient.DefaultProxy).
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
/// <summary>
/// Unity's WWW also has isDone, bytes and progress; this one has none.
/// </summary>
public class WWW : IYieldWait
{
	private volatile bool mIsDone;
	private string mText = string.Empty;
	private string mError;

	public WWW(string inURL) { Task.Run(() => Get(inURL)); }

	public string text { get { return mText; } }
	public string error { get { return mError; } } // null on success
	bool IYieldWait.keepWaiting => !mIsDone;

	// A client per request: it takes HttpClient.DefaultProxy as it is when the request starts.
	private async Task Get(string inURL) {
		try {
			using (HttpClient tClient = new HttpClient())
			using (HttpResponseMessage tResponse = await tClient.GetAsync(inURL)) {
				mText = await tResponse.Content.ReadAsStringAsync();
				if (!tResponse.IsSuccessStatusCode) mError = (int)tResponse.StatusCode + " " + tResponse.ReasonPhrase;
			}
		} catch (System.Exception e) { mError = e.Message; }
		mIsDone = true;
	}
}
}
