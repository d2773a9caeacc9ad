/*
 * Talks to a JSON-over-HTTP account service from a Unity app and keeps the session data it
 * returns. Most public request methods start a coroutine. That coroutine posts a hand-built JSON
 * body with WWW and waits for the reply. It then records the request name, a 0/1 success flag and
 * an error text before calling the caller's success or error delegate. A successful login or
 * session lookup fills the shared session id, email, organization, apps and feature fields, and
 * caches the reply in PlayerPrefs under "login_info". Later requests send that session id, so
 * login, getSessInfo or setUpInformation must run first; the getters re-parse the cached JSON
 * strings on demand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System.Text;

/// <summary>
/// Derives from MonoBehaviour so StartCoroutine is available; requests span several frames and
/// report through delegates instead of return values.
/// </summary>
public class ClientServerAPI : MonoBehaviour {
	//SERVER URLS//
	private const string baseURL = "https://healthapi.example";
	private const string loginURL = "https://healthapi.example/api/login";
	private const string logoutURL = "https://healthapi.example/api/logout.php";
	private const string getPreferencesURL = "https://healthapi.example/api/get_preferences";
	private const string setPreferencesURL = "https://healthapi.example/api/set_preferences";
	private const string getLogURL = "https://healthapi.example/api/get_log";
	private const string sendEventsURL = "https://healthapi.example/api/send_event";
	private const string getSessionInfoURL = "https://healthapi.example/api/get_sessioninfo";
	/// <summary>
	/// Unlike the other endpoints, this one receives form fields rather than a raw JSON body.
	/// </summary>
	private const string sendCameraSettingsURL = "http://camera.example/app/persist_custom_camera.php";
	//CONSTANTS//
	private const string app_name = "insomnia_yoga";

	/// <summary>
	/// Receives the parsed preferences and features; it is dereferenced by getPrefsFromServer,
	/// getYogaFeaturesFromServer and loadFromCache, so it must be assigned before those run.
	/// </summary>
	public ServerEventController serverEventController;
	/*Data*/
	private string lastRequest_,error_,session_id_,last_login_,email_,organizationName_,customizationsInfo_,appsInfo_,appsInfo_Features_Yoga,preferences_,logInformation_;
	/// <summary>
	/// Set to 1 or 0 only when a coroutine finishes, so it describes whichever request completed
	/// last, not the one started last; it is 0 before any request completes.
	/// </summary>
	private int lastRequestSuccess_;
	/*Accessors*/
	public string lastRequest { get { return lastRequest_; } }
	public int lastRequestSuccess { get { return lastRequestSuccess_; } }
	public string error { get { return error_; } }
	/*Delegate*/
	public delegate void finishedRequest();
	public delegate void attemptReturnedError();

	/// <summary>
	/// Starts the login coroutine and returns at once; the outcome arrives later through success or
	/// error.
	/// </summary>
	public void login(string email, string password, finishedRequest success, attemptReturnedError error) {
		StartCoroutine(loginCoroutine(email, password, success, error));
	}
	/// <summary>
	/// Rebuilds the session fields from the reply cached in "login_info" without a network call,
	/// repeating the parsing done after a successful login; it expects loginCoroutine or
	/// getSessInfoCoroutine to have stored that reply.
	/// </summary>
	public void setUpInformation () {
		JsonReader data = new JsonReader(PlayerPrefs.GetString("login_info",string.Empty));

		Dictionary<string, object> responseDictionary = data.Deserialize<Dictionary<string,object>>();
		email_ = responseDictionary["email"].ToString ();
		PlayerPrefs.SetString ("email", email_);
		session_id_ = responseDictionary["session_id"].ToString();
		
		Dictionary<string, object> organization = (Dictionary<string, object>)responseDictionary["organization"];
		organizationName_ = organization["name"].ToString();
		System.Array customizationsArray = (System.Array)organization["customizations"];
		// Starts as "{ }" so that getInformationFromOrganization parses an empty dictionary when
		// the organization has no customizations; only the first customization entry is kept.
		customizationsInfo_ = "{ }";
		if(customizationsArray.Length > 0) {
			customizationsInfo_ =  JsonWriter.Serialize(customizationsArray.GetValue(0));
		}
		System.Array apps = (System.Array)organization["apps"];
		// Keeps the whole apps array as JSON so getInformationFromOrganization can look up per-app
		// fields later.
		appsInfo_ = JsonWriter.Serialize(apps);

		// -1 means no app in the list is named app_name; the loop stops at the first match.
		int indexOfYoga = -1;
		for (int i = 0; i < apps.Length; i++) {
			Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
			if(currentApp["name"].ToString() == app_name) {
				indexOfYoga = i;
				break;
			}
		}
		Dictionary<string, object> yogaApp = (Dictionary<string, object>)apps.GetValue(indexOfYoga);
		appsInfo_Features_Yoga = JsonWriter.Serialize(yogaApp["features"]);
	}
	/// <summary>
	/// Resumes an existing session from its id instead of from credentials.
	/// </summary>
	public void getSessInfo(string id,finishedRequest success, attemptReturnedError error) {
		StartCoroutine(getSessInfoCoroutine(id,success,error));
	}
	private IEnumerator getSessInfoCoroutine(string id, finishedRequest success, attemptReturnedError error) {
		string postedJson = "{ \"session_id\":\""+id+"\"}";
		// Supplying a body makes WWW send a POST; the body is encoded as ASCII.
		WWW www = new WWW(getSessionInfoURL, new ASCIIEncoding().GetBytes(postedJson));
		
		// Waits for the download to finish with no time limit, unlike the timed loop in
		// loginCoroutine.
		yield return www;
		
		lastRequest_ = "get_sessioninfo";
		error_ = string.Empty;
		if (www.error != null) {
			lastRequestSuccess_ = 0;
			// Appends the session id to the transport error text.
			error_ = www.error + " " + id;
			error();
		} else {
			JsonReader data = new JsonReader(www.text);

			Dictionary<string, object> responseDictionary = data.Deserialize<Dictionary<string,object>>();
			// The server reports failures through a non-empty "error" field even when the HTTP
			// call succeeds; the dictionary indexer throws if the reply has no "error" key.
			if(responseDictionary["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = responseDictionary["error"].ToString();
				error();
			} else {
				lastRequestSuccess_ = 1;
				// Caches the raw reply text, which setUpInformation and getFeaturesFromCache read
				// later.
				PlayerPrefs.SetString("login_info", www.text);
				session_id_ = responseDictionary["session_id"].ToString();
				email_ = responseDictionary["email"].ToString();
				PlayerPrefs.SetString ("email", email_);
				Dictionary<string, object> organization = (Dictionary<string, object>)responseDictionary["organization"];
				organizationName_ = organization["name"].ToString();
				System.Array customizationsArray = (System.Array)organization["customizations"];
				customizationsInfo_ = "{ }";
				if(customizationsArray.Length > 0) {
					customizationsInfo_ =  JsonWriter.Serialize(customizationsArray.GetValue(0));
				}
				System.Array apps = (System.Array)organization["apps"];
				appsInfo_ = JsonWriter.Serialize(apps);
				
				int indexOfYoga = -1;
				for (int i = 0; i < apps.Length; i++) {
					Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
					if(currentApp["name"].ToString() == app_name) {
						indexOfYoga = i;
						break;
					}
				}
				// A valid session whose organization lists no app_name entry still ends in the
				// error delegate with a subscription message; lastRequestSuccess was already set
				// to 1 and is left so.
				if(indexOfYoga >= 0) {
					Dictionary<string, object> yogaApp = (Dictionary<string, object>)apps.GetValue(indexOfYoga);
					appsInfo_Features_Yoga = JsonWriter.Serialize(yogaApp["features"]);
					Debug.Log(appsInfo_Features_Yoga);
					success();
				} else {
					error_ = "You do not have the proper subscription.";
					error();
				}
			}
		}
		yield return 0;
	}
	private IEnumerator loginCoroutine(string email, string password, finishedRequest success, attemptReturnedError error) {
		// The Guid default is used only when no id is stored yet; writing it back keeps the same
		// install id on every later login.
		string uid = PlayerPrefs.GetString("insomnia_yoga_instanceid", System.Guid.NewGuid().ToString());
		PlayerPrefs.SetString("insomnia_yoga_instanceid", uid);

		// Email and password go through JsonWriter.Serialize, so they are quoted and escaped
		// inside the hand-built JSON.
		string json = "{ \"install_guid\":\""+uid+"\", \"email\":"+JsonWriter.Serialize(email)+", \"password\":"+JsonWriter.Serialize(password)+"}";

		WWW www = new WWW(loginURL, new ASCIIEncoding().GetBytes(json));

		float time = 0;
		// Wait limit in seconds; it drops to 2 when a cached login reply exists. At 60 fps
		// (deltaTime ≈ 0.0167) that is about 120 frames.
		float targetTime = 10;

		if(PlayerPrefs.GetString("login_info",string.Empty) != string.Empty) {targetTime = 2;}

		// Polls once per frame and adds Time.deltaTime, so the limit tracks game time rather than
		// wall-clock time.
		while(time < targetTime && !www.isDone) {
			time += Time.deltaTime;
			yield return 1;
		}

		lastRequest_ = "login";
		error_ = string.Empty;
		// A request still running at the time limit is reported the same way as a network failure.
		if (www.error != null || !www.isDone) {
			lastRequestSuccess_ = 0;
			error_ = "Could not connect to the server.";
			error();
		} else {
			Dictionary<string, object> responseDictionary = JsonReader.Deserialize<Dictionary<string, object>>(www.text);

			if(responseDictionary["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = responseDictionary["error"].ToString();
				error();
			} else {
				lastRequestSuccess_ = 1;
				
				PlayerPrefs.SetString("login_info", JsonWriter.Serialize(responseDictionary));
				Dictionary<string, object> organization = (Dictionary<string, object>)responseDictionary["organization"];
				
				System.Array apps = (System.Array)organization["apps"];

				// getPassword reads this value back.
				PlayerPrefs.SetString ("password", password);
				email_ = responseDictionary["email"].ToString();
				PlayerPrefs.SetString ("email", email_);
				session_id_ = responseDictionary["session_id"].ToString();
				organizationName_ = organization["name"].ToString();
				System.Array customizationsArray = (System.Array)organization["customizations"];
				customizationsInfo_ = "{ }";
				if(customizationsArray.Length > 0) {
					customizationsInfo_ =  JsonWriter.Serialize(customizationsArray.GetValue(0));
				}
				appsInfo_ = JsonWriter.Serialize(apps);
				int indexOfYoga = -1;
				for (int i = 0; i < apps.Length; i++) {
					Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
					if(currentApp["name"].ToString() == app_name) {
						indexOfYoga = i;
						break;
					}
				}
				// Same subscription check as getSessInfoCoroutine; lastRequestSuccess stays 1 when
				// it fails.
				if(indexOfYoga >= 0) {
					Dictionary<string, object> yogaApp = (Dictionary<string, object>)apps.GetValue(indexOfYoga);

					appsInfo_Features_Yoga = JsonWriter.Serialize(yogaApp["features"]);
					success();
				} else {
					error_ = "You do not have the proper subscription.";
					error();
				}
			}
		}
		yield return 0;
	}
	/// <summary>
	/// Logout takes no delegates; its result is visible only through lastRequest,
	/// lastRequestSuccess and error, and the stored session fields are not cleared.
	/// </summary>
	public void logout() {
		StartCoroutine(logoutCoroutine());
	}
	private IEnumerator logoutCoroutine() {
		// Sends the session id stored by the last login, session lookup or setUpInformation.
		string postedJson = "{ \"session_id\":\""+session_id_+"\"}";
		WWW www = new WWW(logoutURL, new ASCIIEncoding().GetBytes(postedJson));
		
		yield return www;
		
		lastRequest_ = "logout";
		error_ = string.Empty;
		if (www.error != null) {
			lastRequestSuccess_ = 0;
			error_ = "Could not connect to the server.";
		} else {
			JsonReader data = new JsonReader(www.text);
			
			Dictionary<string, object> dict = data.Deserialize<Dictionary<string, object>>();
			if(dict["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = dict["error"].ToString();
			} else {
				lastRequestSuccess_ = 1;
			}
		}
		yield return 0;
	}
	/// <summary>
	/// Fetches this app's preferences; on success getPrefsFromServer can apply them.
	/// </summary>
	public void yogaGetPreferences(finishedRequest success, attemptReturnedError error) {
		StartCoroutine(yogaGetPreferencesCoroutine(success,error));
	}
	private IEnumerator yogaGetPreferencesCoroutine(finishedRequest success, attemptReturnedError error) {
		string postedJson = "{ \"session_id\":\""+session_id_+"\", \"app\":\""+app_name+"\"}";
		WWW www = new WWW(getPreferencesURL, new ASCIIEncoding().GetBytes(postedJson));
		
		yield return www;
		
		lastRequest_ = "get_preferences";
		error_ = string.Empty;
		if (www.error != null) {
			lastRequestSuccess_ = 0;
			error_ = "Could not connect to the server.";
			error();
		} else {
			JsonReader data = new JsonReader(www.text);
			
			Dictionary<string, object> responseDict = data.Deserialize<Dictionary<string,object>>();
			if(responseDict["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = responseDict["error"].ToString();
				error();
			} else {
				// The cache key starts with the email, so each account on the device keeps its own
				// copy; getPrefsFromCache reads the same key.
				PlayerPrefs.SetString (email_ + "_prefs_insomnia_yoga", JsonWriter.Serialize (responseDict ["prefs"]));
				lastRequestSuccess_ = 1;
				// getPrefsFromServer consumes this string.
				preferences_ = JsonWriter.Serialize(responseDict["prefs"]);
				success();
			}
		}
		yield return 0;
	}
	/// <summary>
	/// Requests preferences for the app "pranayama" and stores the result in the same fields and
	/// cache key as yogaGetPreferences.
	/// </summary>
	public void pranayamaGetPreferences(finishedRequest success, attemptReturnedError error) {
		StartCoroutine(pranayamaGetPreferencesCoroutine(success,error));
	}
	private IEnumerator pranayamaGetPreferencesCoroutine(finishedRequest success, attemptReturnedError error) {
		string postedJson = "{ \"session_id\":\""+session_id_+"\", \"app\":\"pranayama\"}";
		WWW www = new WWW(getPreferencesURL, new ASCIIEncoding().GetBytes(postedJson));
		
		yield return www;
		
		lastRequest_ = "get_preferences";
		error_ = string.Empty;
		if (www.error != null) {
			lastRequestSuccess_ = 0;
			error_ = "Could not connect to the server.";
			error();
		} else {
			JsonReader data = new JsonReader(www.text);
			
			Dictionary<string, object> responseDict = data.Deserialize<Dictionary<string,object>>();
			if(responseDict["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = responseDict["error"].ToString();
				error();
			} else {
				PlayerPrefs.SetString (email_ + "_prefs_insomnia_yoga", JsonWriter.Serialize (responseDict ["prefs"]));
				lastRequestSuccess_ = 1;
				preferences_ = JsonWriter.Serialize(responseDict["prefs"]);
				success();
			}
		}
		yield return 0;
	}
	/// <summary>
	/// Uploads the preferences string as a single JSON string value.
	/// </summary>
	public void yogaSetPreferences(string preferences,finishedRequest success, attemptReturnedError error) {
		StartCoroutine(yogaSetPreferencesCoroutine(preferences,success,error));
	}
	private IEnumerator yogaSetPreferencesCoroutine(string preferences, finishedRequest success, attemptReturnedError error) {
		// stringWithinAString escapes the preferences so they nest as a string: {"a":1} is sent as
		// "{\"a\":1}".
		string postedJson = "{ \"session_id\":\""+session_id_+"\", \"app\":\""+app_name+"\", \"prefs\":\""+stringWithinAString(preferences)+"\"}";
		Debug.Log(preferences);
		WWW www = new WWW(setPreferencesURL, new ASCIIEncoding().GetBytes(postedJson));
		
		yield return www;
		
		lastRequest_ = "set_preferences";
		error_ = string.Empty;
		if (www.error != null) {
			lastRequestSuccess_ = 0;
			error_ = "Could not connect to the server.";
			error();
		} else {
			JsonReader data = new JsonReader(www.text);
			
			Dictionary<string, object> responseDictionary = data.Deserialize<Dictionary<string,object>>();
			if(responseDictionary["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = responseDictionary["error"].ToString();
				error();
			} else {
				lastRequestSuccess_ = 1;
				success();
			}
		}
		yield return 0;
	}
	public void yogaGetLog(string startDate, string endDate, finishedRequest success, attemptReturnedError error) {
		StartCoroutine(yogaGetLogCoroutine(startDate,endDate,success,error));
	}
	/// <summary>
	/// DateTime.Parse uses the current culture; the start is widened to 00:00 and the end to 23:59
	/// of their days.
	/// </summary>
	private IEnumerator yogaGetLogCoroutine(string startDate, string endDate, finishedRequest success, attemptReturnedError error) {
		System.DateTime startDateTime = System.DateTime.Parse(startDate);
		System.DateTime endDateTime = System.DateTime.Parse(endDate);
		// Month and day are not zero-padded: month 3, day 5 yields "…-3-5 00:00".
		string startDateString = startDateTime.Year + "-" + startDateTime.Month + "-" + startDateTime.Day + " 00:00";
		string endDateString = endDateTime.Year + "-" + endDateTime.Month + "-" + endDateTime.Day + " 23:59";
		string postedJson = "{ \"session_id\":\""+session_id_+"\", \"app\":\""+app_name+"\", \"start\":\""+startDateString+"\", \"end\":\""+endDateString+"\"}";
		WWW www = new WWW(getLogURL, new ASCIIEncoding().GetBytes(postedJson));
		
		yield return www;
		
		lastRequest_ = "get_log";
		error_ = string.Empty;
		if (www.error != null) {
			lastRequestSuccess_ = 0;
			error_ = "Could not connect to the server.";
			error();
		} else {
			JsonReader data = new JsonReader(www.text);
			
			Dictionary<string, object> responseDictionary = data.Deserialize<Dictionary<string,object>>();
			if(responseDictionary["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = responseDictionary["error"].ToString();
				error();
			} else {
				lastRequestSuccess_ = 1;
				// Events are cached under "log_data" and kept in logInformation_ for
				// getExerciseCounts.
				PlayerPrefs.SetString("log_data", JsonWriter.Serialize (responseDictionary["events"]));
				logInformation_ = JsonWriter.Serialize(responseDictionary["events"]);
				success();
			}
		}
	}
	public void yogaSendEvents(string event_, string name_, finishedRequest success, attemptReturnedError error) {
		StartCoroutine(yogaSendEventsCoroutine(event_,name_,success,error));
	}
	private IEnumerator yogaSendEventsCoroutine(string event_, string name_, finishedRequest success, attemptReturnedError error) {
		// event_ is inserted between quotes as-is, then the whole body passes through
		// cleanUpForJson, so which quotes survive depends on their neighbours.
		string postedJson = "{ \"session_id\":\""+session_id_+"\", \"app\":\""+app_name+"\", \"data\":\""+event_+"\"}";
		Debug.Log(cleanUpForJson(postedJson));
		WWW www = new WWW(sendEventsURL, new ASCIIEncoding().GetBytes(cleanUpForJson(postedJson)));
		
		yield return www;
		
		lastRequest_ = "send_event";
		error_ = string.Empty;
		if (www.error != null) {
			lastRequestSuccess_ = 0;
			error_ = "Could not connect to the server.";
			Debug.Log(error_);
			error();
		} else {
			JsonReader data = new JsonReader(www.text);
			
			Dictionary<string, object> responseDictionary = data.Deserialize<Dictionary<string,object>>();
			if(responseDictionary["error"].ToString().Length > 0) {
				lastRequestSuccess_ = 0;
				error_ = responseDictionary["error"].ToString();
				Debug.Log(error_);
				error();
			} else {
				lastRequestSuccess_ = 1;
				success();
			}
		}
		yield return 0;
	}
	//JSON PARSING FUNCTIONS/////////////////////////////////////////////////////////////////
	public string getInformationFromOrganization(string subCategory, string infoWanted, bool lastMod) {
		// "name" returns the organization name; "customizations" with "splash" reads the "S" or
		// "last_modified" key of the first customization, chosen by lastMod; any other subCategory
		// looks up infoWanted on the app_name entry of appsInfo_.
		string result = string.Empty;
		if(subCategory == "name") {return organizationName_;}
		if(subCategory == "customizations") {
			if(infoWanted == "splash" && !lastMod) {
				JsonReader customJson = new JsonReader(customizationsInfo_);
				Dictionary<string, object> customizations = customJson.Deserialize<Dictionary <string, object>>();
				if(customizations.ContainsKey("S")) {
					result = customizations["S"].ToString();
				}
			} else if(infoWanted == "splash" && lastMod) {
				if(customizationsInfo_ != null) {
				JsonReader customJson = new JsonReader(customizationsInfo_);
				Dictionary<string, object> customizations = customJson.Deserialize<Dictionary <string, object>>();
					if(customizations.ContainsKey("last_modified")) {
						result = customizations["last_modified"].ToString();
					}
				}
				else {
					return string.Empty;
				}
			} else {
				// Any customization key other than "splash" returns this fixed text instead of an
				// empty string.
				return "getInformationFromOrganization error";
			}
		} else if(infoWanted == "sub_expires") {
			JsonReader appsJson = new JsonReader(appsInfo_);
			System.Array apps = appsJson.Deserialize<System.Array>();
			for(int i = 0; i < apps.Length; i++) {
				Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
				if(currentApp["name"].ToString() == app_name) {
					result = JsonWriter.Serialize(currentApp[infoWanted]);
				}
			}
		} else if(infoWanted == "pref_last_modified") {
			JsonReader appsJson = new JsonReader(appsInfo_);
			System.Array apps = appsJson.Deserialize<System.Array>();
			for(int i = 0; i < apps.Length; i++) {
				Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
				if(currentApp["name"].ToString() == app_name) {
					if(currentApp.ContainsKey(infoWanted)) {
						result = currentApp[infoWanted].ToString();						
					}
					break;
				}
			}
		} else if(infoWanted == "sub_created") {
			JsonReader appsJson = new JsonReader(appsInfo_);
			System.Array apps = appsJson.Deserialize<System.Array>();
			for(int i = 0; i < apps.Length; i++) {
				Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
				if(currentApp["name"].ToString() == app_name) {
					result = JsonWriter.Serialize(currentApp[infoWanted]);
				}
			}
		}  else if(infoWanted == "log_last_event") {
			JsonReader appsJson = new JsonReader(appsInfo_);
			System.Array apps = appsJson.Deserialize<System.Array>();
			for(int i = 0; i < apps.Length; i++) {
				Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
				if(currentApp["name"].ToString() == app_name && currentApp.ContainsKey(infoWanted)) {
					result = JsonWriter.Serialize(currentApp[infoWanted]);
				}
			}
		} else {
			// Any other key is treated as a feature name inside the app's "features" object; the
			// indexer throws if the feature is absent.
			JsonReader appsJson = new JsonReader(appsInfo_);
			System.Array apps = appsJson.Deserialize<System.Array>();
			for(int i = 0; i < apps.Length; i++) {
				Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
				if(currentApp["name"].ToString() == app_name) {
					Dictionary<string, object> features = (Dictionary<string, object>)currentApp["features"];
					result = JsonWriter.Serialize(features[infoWanted]);
				}
			}
		}
		// Serialized JSON strings keep their surrounding quotes, so the first and last characters
		// are removed: "\"gold\"" becomes gold. Numbers and objects do not start with a quote and
		// come back as JSON text; escapes inside a string are not undone.
		if(result.Length > 0 && result[0] == '"') {
			result = result.Remove(0,1);
			result = result.Remove(result.Length-1);
		}
		return result;
	}
	/// <summary>
	/// Needs a successful preferences fetch first; it passes the cleaned preferences_ to
	/// serverEventController as a reader.
	/// </summary>
	public void getPrefsFromServer() {
		preferences_ = cleanUpForJson(preferences_);
		Debug.Log (preferences_);
		JsonReader prefs = new JsonReader(preferences_);
		serverEventController.applyThisPref(prefs);
	}
	/// <summary>
	/// Uses the features captured by the last login or session lookup.
	/// </summary>
	public void getYogaFeaturesFromServer() {
		JsonReader features = new JsonReader(appsInfo_Features_Yoga);
		serverEventController.applyThisFeature(features);
	}
	/// <summary>
	/// Reads the persisted email rather than email_, so it works before any request in this run.
	/// </summary>
	public string getUsername() {
		return PlayerPrefs.GetString("email", string.Empty);
	}
	public string getPassword() {
		return PlayerPrefs.GetString("password", string.Empty);
	}
	/// <summary>
	/// An empty key returns the whole features object of the app_name entry; a non-empty key
	/// returns only that feature. Returns null when nothing is cached, or when a key is given and
	/// the app has no "features".
	/// </summary>
	public JsonReader getFeaturesFromCache(string key) {
		JsonReader features = null;
		if(PlayerPrefs.GetString("login_info", string.Empty) != string.Empty && key == string.Empty) {
			JsonReader logins = new JsonReader(PlayerPrefs.GetString("login_info", string.Empty));
			Dictionary<string, object> responseDictionary = logins.Deserialize<Dictionary<string,object>>();
			Dictionary<string, object> organization = (Dictionary<string, object>)responseDictionary["organization"];
			System.Array apps = (System.Array)organization["apps"];
			int yogaApp = -1;
			for(int i = 0; i < apps.Length; i++) {
				Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
				if(currentApp["name"].ToString() == app_name) {
					yogaApp = i;
					break;
				}
			}
			Dictionary<string, object> yoga = (Dictionary<string, object>)apps.GetValue(yogaApp);
			features = new JsonReader(JsonWriter.Serialize (yoga["features"]));
		}else if(PlayerPrefs.GetString("login_info", string.Empty) != string.Empty && key != string.Empty) {
			JsonReader logins = new JsonReader(PlayerPrefs.GetString("login_info", string.Empty));
			Dictionary<string, object> responseDictionary = logins.Deserialize<Dictionary<string,object>>();
			Dictionary<string, object> organization = (Dictionary<string, object>)responseDictionary["organization"];
			System.Array apps = (System.Array)organization["apps"];
			int yogaApp = -1;
			for(int i = 0; i < apps.Length; i++) {
				Dictionary<string, object> currentApp = (Dictionary<string, object>)apps.GetValue(i);
				if(currentApp["name"].ToString() == app_name) {
					yogaApp = i;
					break;
				}
			}
			Dictionary<string, object> yoga = (Dictionary<string, object>)apps.GetValue(yogaApp);
			if(yoga.ContainsKey("features")) {
				features = new JsonReader(JsonWriter.Serialize (((Dictionary<string, object>)yoga["features"])[key]));
			}
		}
		return features;
	}
	/// <summary>
	/// Sends and forgets: the reply is never read, and lastRequest, lastRequestSuccess and error
	/// are left untouched.
	/// </summary>
	public void sendCameraSettings(string data) {
		StartCoroutine(sendCameraSettingsCoroutine(data));
	}
	private IEnumerator sendCameraSettingsCoroutine(string data) {
		WWWForm wform = new WWWForm();
		wform.AddField ("app", app_name);
		wform.AddField("data", data);

		WWW www = new WWW(sendCameraSettingsURL,wform);
		
		yield return www;
	}
	public JsonReader getPrefsFromCache() {
		// The key depends on email_, so login, getSessInfo or setUpInformation must have set it;
		// the key matches the one written by the preference fetches.
		return new JsonReader (PlayerPrefs.GetString(email_ + "_prefs_insomnia_yoga"));
	}
	public void loadFromCache() {
		// Applies cached features with no network call, using the whole-features branch of
		// getFeaturesFromCache.
		serverEventController.applyThisFeature(getFeaturesFromCache(string.Empty));
	}
	/// <summary>
	/// Counts "workoutDidEnd" events per calendar day in the log from the last yogaGetLog. For
	/// example, three such events on one day and one on another give two keys, with counts 3 and 1.
	/// </summary>
	public Dictionary<string,int> getExerciseCounts() {
		Dictionary<string,int> result = new Dictionary<string, int>();
		JsonReader logs = new JsonReader(logInformation_);
		System.Array logArray = logs.Deserialize<System.Array>();
		for(int i = 0; i < logArray.Length; i++) {
			Dictionary<string, object> currentLog = (Dictionary<string, object>)logArray.GetValue(i);
			if(currentLog["name"].ToString() == "workoutDidEnd") {
				System.DateTime timestamp = System.DateTime.Parse((string)currentLog["timestamp"]);
				// The key is month/day/year without padding, such as "3/5/…", so single-digit
				// parts stay one character.
				string date = timestamp.Month + "/" + timestamp.Day + "/" + timestamp.Year;
				if(result.ContainsKey(date)) {
					result[date]++;
				} else {
					result[date] = 1;
				}
			}
		}
		return result;
	}
	/// <summary>
	/// Keeps every character except backslashes and quotes, each judged against its neighbours. A
	/// backslash stays only when the next character is neither a backslash nor a quote. A quote is
	/// dropped when it is first or last, before [ or {, after } or ], or two after } or ]. For
	/// example, {"k":"{}"} becomes {"k":{}}.
	/// </summary>
	private string cleanUpForJson(string jsonString) {
		string returnString = string.Empty;
		for(int i = 0; i < jsonString.Length; i++) {
			if(jsonString[i] != '\\' && jsonString[i] != '\"') {
				returnString += jsonString[i];
			} else if(jsonString[i] == '\\' && i+1 < jsonString.Length && jsonString[i+1] != '\\' && jsonString[i+1] != '\"') {
				returnString += jsonString[i];
			} else if(jsonString[i] == '\"' &&i!=0 && i!= jsonString.Length-1 && i+1<jsonString.Length && jsonString[i+1] != '[' && jsonString[i+1] != '{' && jsonString[i-1] != '}' && jsonString[i-1] != ']') {
				if(i-2>= 0 && jsonString[i-2] != ']' && jsonString[i-2] != '}' || i-1 == 0) {
					returnString += jsonString[i];
				}
			}
		}

		return returnString;
	}
	/// <summary>
	/// Prefixes each quote and backslash with a backslash so the text can sit inside a JSON string:
	/// a"b becomes a\"b.
	/// </summary>
	private string stringWithinAString(string text) {
		string returnString = string.Empty;
		for(int i = 0; i < text.Length; i++) {
			if(text[i] != '\"' && text[i] != '\\') {
				returnString += text[i];
			} else {
				returnString += '\\';
				returnString += text[i];
			}
		}
		return returnString;
	}
}
