using ICSharpCode.SharpZipLib.GZip;
using mp_torrent.BackEnd;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
namespace torrent_adapter_Deluge
{
    /// <summary>
    /// Deluge Torrent Adapter.
    /// </summary>
    public class DelugeAdapter : ITorrentAdapter
    {

        private TorrentAdapterSettings settings;

        // Browser cookie so we don't need to login every time.
        CookieContainer sessionCookie = null;

        // Check if we're logged in.
        bool login = false;

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// JSON-RPC adapter name.
        /// </summary>
        private static String ADAPTER_NAME = "Deluge";

        /// <summary>
        /// The String path to RPC.
        /// </summary>
        private static String PATH_TO_RPC = "/json";

        /// <summary>
        /// The String path to upload.
        /// </summary>
        private static String PATH_TO_UPLOAD = "/upload";

        /// <summary>
        /// JSON-RPC Identifier.
        /// </summary>
        private static String RPC_ID = "id";

        /// <summary>
        /// JSON-RPC method.
        /// </summary>
        private static String RPC_METHOD = "method";

        /// <summary>
        /// JSON-RPC parameters.
        /// </summary>
        private static String RPC_PARAMS = "params";

        /// <summary>
        /// JSON-RPC results.
        /// </summary>
        private static String RPC_RESULT = "result";

        /// <summary>
        /// JSON-RPC error, an object when the call failed.
        /// </summary>
        private static String RPC_ERROR = "error";

        /// <summary>
        /// JSON-RPC torrents.
        /// </summary>
        private static String RPC_TORRENTS = "torrents";

        /// <summary>
        /// JSON-RPC file.
        /// </summary>
        private static String RPC_FILE = "file";

        /// <summary>
        /// JSON-RPC files.
        /// </summary>
        private static String RPC_FILES = "files";

        /// <summary>
        /// JSON-RPC method session ID.
        /// </summary>
        private static String RPC_SESSION_ID = "_session_id";

        /// <summary>
        /// JSON-RPC method login.
        /// </summary>
        private static String RPC_METHOD_LOGIN = "auth.login";

        /// <summary>
        /// JSON-RPC method get.
        /// </summary>
        private static String RPC_METHOD_GET = "web.update_ui";

        /// <summary>
        /// JSON-RPC method status.
        /// </summary>
        private static String RPC_METHOD_STATUS = "core.get_torrent_status";

        /// <summary>
        /// JSON-RPC method add via URL.
        /// </summary>
        private static String RPC_METHOD_ADD = "core.add_torrent_url";

        /// <summary>
        /// JSON-RPC method add via magnet link.
        /// </summary>
        private static String RPC_METHOD_ADD_MAGNET = "core.add_torrent_magnet";

        /// <summary>
        /// JSON-RPC method add via file.
        /// </summary>
        private static String RPC_METHOD_ADD_FILE = "web.add_torrents";

        /// <summary>
        /// JSON-RPC method remove.
        /// </summary>
        private static String RPC_METHOD_REMOVE = "core.remove_torrent";

        /// <summary>
        /// JSON-RPC method pause.
        /// </summary>
        private static String RPC_METHOD_PAUSE = "core.pause_torrent";

        /// <summary>
        /// JSON-RPC method pause all.
        /// </summary>
        private static String RPC_METHOD_PAUSE_ALL = "core.pause_all_torrents";

        /// <summary>
        /// JSON-RPC method resume.
        /// </summary>
        private static String RPC_METHOD_RESUME = "core.resume_torrent";

        /// <summary>
        /// JSON-RPC method resume all.
        /// </summary>
        private static String RPC_METHOD_RESUME_ALL = "core.resume_all_torrents";

        /// <summary>
        /// JSON-RPC method set config.
        /// </summary>
        private static String RPC_METHOD_SETCONFIG = "core.set_config";

        /// <summary>
        /// JSON-RPC method set file priorities.
        /// </summary>
        private static String RPC_METHOD_SETFILE = "core.set_torrent_file_priorities";

        /// <summary>
        /// JSON-RPC method set torrent options.
        /// </summary>
        private static String RPC_METHOD_SETOPTIONS = "core.set_torrent_options";

        /// <summary>
        /// JSON-RPC method move storage.
        /// </summary>
        private static String RPC_METHOD_MOVESTORAGE = "core.move_storage";

        /// <summary>
        /// JSON-RPC method get_hosts.
        /// </summary>
        private static String RPC_METHOD_GETHOSTS = "web.get_hosts";

        /// <summary>
        /// JSON-RPC method is_connected.
        /// </summary>
        private static String RPC_METHOD_ISCONNECTED = "web.connected";

        /// <summary>
        /// JSON-RPC method connect.
        /// </summary>
        private static String RPC_METHOD_CONNECT = "web.connect";

        /// <summary>
        /// JSON-RPC method value name.
        /// </summary>
        private static String RPC_NAME = "name";

        /// <summary>
        /// JSON-RPC method value state.
        /// </summary>
        private static String RPC_STATUS = "state";

        /// <summary>
        /// JSON-RPC method value save path.
        /// </summary>
        private static String RPC_SAVEPATH = "save_path";

        /// <summary>
        /// JSON-RPC method value max download speed.
        /// </summary>
        private static String RPC_MAXDOWNLOAD = "max_download_speed";

        /// <summary>
        /// JSON-RPC method value max upload speed.
        /// </summary>
        private static String RPC_MAXUPLOAD = "max_upload_speed";

        /// <summary>
        /// JSON-RPC method value rate download.
        /// </summary>
        private static String RPC_RATEDOWNLOAD = "download_payload_rate";

        /// <summary>
        /// JSON-RPC method value upload rate.
        /// </summary>
        private static String RPC_RATEUPLOAD = "upload_payload_rate";

        /// <summary>
        /// JSON-RPC method value number of seeds.
        /// </summary>
        private static String RPC_PEERSGETTING = "num_seeds";

        /// <summary>
        /// JSON-RPC method value number of seeds sending.
        /// </summary>
        private static String RPC_PEERSSENDING = "num_seeds";

        /// <summary>
        /// JSON-RPC method value number of peers connected.
        /// </summary>
        private static String RPC_PEERSCONNECTED = "num_peers";

        /// <summary>
        /// JSON-RPC method value total peers.
        /// </summary>
        private static String RPC_PEERSKNOWN = "total_peers";

        /// <summary>
        /// JSON-RPC method value eta.
        /// </summary>
        private static String RPC_ETA = "eta";

        /// <summary>
        /// JSON-RPC method value total done undiscarded bytes.
        /// </summary>
        private static String RPC_DOWNLOADEDEVER = "total_done";

        /// <summary>
        /// JSON-RPC method value total uploaded bytes.
        /// </summary>
        private static String RPC_UPLOADEDEVER = "total_uploaded";

        /// <summary>
        /// JSON-RPC method value total size.
        /// </summary>
        private static String RPC_TOTALSIZE = "total_size";

        /// <summary>
        /// JSON-RPC method value progress fraction.
        /// </summary>
        private static String RPC_PARTDONE = "progress";

        /// <summary>
        /// JSON-RPC method file details.
        /// </summary>
        private static String RPC_DETAILS = "files";

        /// <summary>
        /// JSON-RPC method file index.
        /// </summary>
        private static String RPC_INDEX = "index";

        /// <summary>
        /// JSON-RPC method file path.
        /// </summary>
        private static String RPC_PATH = "path";

        /// <summary>
        /// JSON-RPC method file size.
        /// </summary>
        private static String RPC_SIZE = "size";

        /// <summary>
        /// JSON-RPC method file progress.
        /// </summary>
        private static String RPC_FILEPROGRESS = "file_progress";

        /// <summary>
        /// JSON-RPC method file priorities.
        /// </summary>
        private static String RPC_FILEPRIORITIES = "file_priorities";

        /// <summary>
        /// JSON-RPC method torrent label.
        /// </summary>
        private static String RPC_LABEL = "label";

        /// <summary>
        /// JSON-RPC method fields array.
        /// </summary>
        private static String[] RPC_FIELDS_ARRAY = { RPC_NAME,
                RPC_STATUS, RPC_SAVEPATH, RPC_RATEDOWNLOAD, RPC_RATEUPLOAD, RPC_PEERSGETTING,
                RPC_PEERSSENDING, RPC_PEERSCONNECTED, RPC_PEERSKNOWN, RPC_ETA, RPC_DOWNLOADEDEVER,
                RPC_UPLOADEDEVER, RPC_TOTALSIZE, RPC_PARTDONE, RPC_LABEL};

        /// <summary>
        /// Main constructor.
        /// </summary>
        public DelugeAdapter()
        {
        }

        /// <summary>
        /// Initialises the connection to Deluge.
        /// </summary>
        /// <param name="settings">Settings to retrieve.</param>
        public void Init(TorrentAdapterSettings settings)
        {
            logger.Info("Initializing adapter");
            this.settings = settings;
            try
            {
                // A login failure is only logged, so the adapter is still usable. Later requests
                // try the login again until it succeeds.
                Login();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error on login" , ex);
            }
        }

        /// <summary>
        /// Logs into a Deluge WebUI.
        /// </summary>
        /// <returns>Login status, true for success, false for fail.</returns>
        public Boolean Login()
        {
            if (!login)
            {
                JObject jsonData = new JObject();
                jsonData.Add(RPC_METHOD, RPC_METHOD_LOGIN);
                JArray jsonParams = new JArray();
                jsonParams.Add(settings.Password);
                jsonData.Add(RPC_PARAMS, jsonParams);
                // The login uses id 1 and every other request uses id 2. The id is never read
                // back.
                jsonData.Add(RPC_ID, 1);
                // A fresh container is set before the login request so that the session cookie
                // from auth.login is stored and sent with every later request. Once the login has
                // succeeded, later calls skip it; after a failed one, the next call tries again.
                sessionCookie = new CookieContainer();
                JObject jsonResult = MakeRequest(jsonData);

                if (jsonResult != null)
                {
                    // The result of auth.login is a boolean. A response without it makes this cast
                    // throw, and Init only logs that.
                    Boolean loginResult = (Boolean)jsonResult[RPC_RESULT];

                    if (loginResult)
                        login = true;
                    else
                        login = false;
                }
                else
                {
                    login = false;
                }
            }

            logger.Info("Login status: " + login);
            return login;
        }

        /// <summary>
        /// Builds a JSON request that Deluge will accept.
        /// </summary>
        /// <param name="sendMethod">The method to call.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns></returns>
        private JObject BuildRequest(String sendMethod, JArray parameters)
        {
            if (!login)
                Login();
            JObject jsonData = new JObject();

            jsonData.Add(RPC_METHOD, sendMethod);

            // A null parameter list is sent as an empty array, because the params member must
            // always be present.
            if (parameters == null)
                jsonData.Add(RPC_PARAMS, new JArray());
            else
                jsonData.Add(RPC_PARAMS, parameters);

            // The id is fixed at 2 for every call after login. Responses are read straight from
            // each call's reply, so ids are never matched.
            jsonData.Add(RPC_ID, 2);

            return jsonData;
        }

        /// <summary>
        /// Executes request.
        /// </summary>
        /// <param name="data">Request to execute.</param>
        /// <returns>JSON response object.</returns>
        private JObject MakeRequest(JObject data)
        {
            // This is a process-wide setting. Turning it off makes the POST body go out at once
            // rather than waiting for a 100 Continue reply.
            ServicePointManager.Expect100Continue = false;

            try
            {
                // Create the request, and get a stream ready with the POST data.
                String requestURL = (settings.Ssl ? "https://" : "http://") + settings.Address + ":" + settings.Port + PATH_TO_RPC;
                var request = (HttpWebRequest)WebRequest.Create(requestURL);
                // Every request shares the login cookie. Without it Deluge treats the calls as
                // unauthenticated.
                request.CookieContainer = sessionCookie;
                request.Method = "POST";
                // The timeout is in milliseconds, so a call taking longer than 2 seconds fails and
                // returns null.
                request.Timeout = 2000;
                using (Stream stream = request.GetRequestStream())
                {
                    using (StreamWriter sw = new System.IO.StreamWriter(stream))
                    {
                        Console.WriteLine(data[RPC_METHOD]);
                        sw.Write(data.ToString());
                    }
                }

                // Perform the request and read the response.
                using (Stream stream = request.GetResponse().GetResponseStream())
                {
                    // Deluge compresses data, so we need to decompress it.
                    using (GZipInputStream gis = new GZipInputStream(stream))
                    {
                        // Read the data to a String.
                        using (StreamReader reader = new System.IO.StreamReader(gis))
                        {
                            var result = reader.ReadToEnd();
                            Console.Write(result);

                            // JSON-ify it.
                            JObject json = JObject.Parse(result);

                            // Deluge reports a failed call as an error object beside a null result.
                            if (json[RPC_ERROR] is JObject)
                                return null;
                            return json;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Every failure here returns null, whether it comes from the network, gzip or
                // JSON. The public methods report success as a non-null response only.
                return null;
            }
        }

        /// <summary>
        /// Converts between Deluge's unique torrent states to what's expected by torrent-client.
        /// </summary>
        /// <param name="state">State to convert.</param>
        /// <returns>Converted state.</returns>
        private TorrentStatus ConvertDelugeState(String state)
        {
            // A state not listed below keeps the enum's default value. A null state throws,
            // because Equals is called on it.
            TorrentStatus status = new TorrentStatus();

            if (state.Equals("Paused"))
            {
                status = TorrentStatus.Paused;
            }
            else if (state.Equals("Seeding"))
            {
                status = TorrentStatus.Seeding;
            }
            else if (state.Equals("Downloading") || state.Equals("Active"))
            {
                status = TorrentStatus.Downloading;
            }
            else if (state.Equals("Checking"))
            {
                status = TorrentStatus.Checking;
            }
            else if (state.Equals("Queued"))
            {
                status = TorrentStatus.Queued;
            }

            logger.Info("Converted Deluge state " +  state + " to " + status);
            return status;
        }

        /// <summary>
        /// Parses the JSON response to get the torrent array.
        /// </summary>
        /// <param name="response">The JSON response to parse.</param>
        /// <returns>torrent-client's expected torrent list.</returns>
        private List<Torrent> ParseJsonRetrieveTorrents(JObject response)
        {
            List<Torrent> toReturn = new List<Torrent>();

            // The torrents entry is an object keyed by torrent hash. Each child is a JProperty
            // whose Name is the hash and whose single child holds the requested fields.
            var torrents = response[RPC_RESULT][RPC_TORRENTS].Children();
            int index = 0;

            foreach (JToken result in torrents)
            {
                String key = ((JProperty)result).Name;
                // First() takes the property's value object, the one that holds the fields named
                // in RPC_FIELDS_ARRAY.
                JToken deluge = result.Children().First();

                // The index is this list's position, counted from 0 in the order Deluge returned
                // the torrents. The hash in key is what later calls send back through GetUniqueID.
                toReturn.Add(new Torrent(index++, key,
                        (String)deluge[RPC_NAME],
                        ConvertDelugeState((String)deluge[RPC_STATUS]),
                        (String)deluge[RPC_SAVEPATH],
                        (int)deluge[RPC_RATEDOWNLOAD], (int)deluge[RPC_RATEUPLOAD],
                        (int)deluge[RPC_PEERSGETTING], (int)deluge[RPC_PEERSSENDING],
                        (int)deluge[RPC_PEERSCONNECTED], (int)deluge[RPC_PEERSKNOWN], (int)deluge[RPC_ETA],
                        (long)deluge[RPC_DOWNLOADEDEVER], (long)deluge[RPC_UPLOADEDEVER],
                        (long)deluge[RPC_TOTALSIZE], (float)(double)deluge[RPC_PARTDONE] / 100,
                        0, null, new DateTime()));
            }

            return toReturn;
        }

        /// <summary>
        /// Retrieves the file list for a torrent.
        /// </summary>
        /// <param name="response">Response to parse.</param>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <returns>Files in the torrent that need downloading.</returns>
        private List<TorrentFile> ParseJsonFileListing(JObject response, Torrent torrent)
        {
            List<TorrentFile> toReturn = new List<TorrentFile>();

            var files = response[RPC_RESULT][RPC_DETAILS].Children();
            // File progress is a list parallel to the files list, matched only by position. Both
            // must come from the same response so that entry n describes file n.
            var progress = response[RPC_RESULT][RPC_FILEPROGRESS].Children().ToList();
            var priorities = response[RPC_RESULT][RPC_FILEPRIORITIES].Children().ToList();

            int index = 0;
            foreach(JToken file in files)
            {
                JToken info = file;

                Console.WriteLine(info[RPC_SIZE]);
                // The key is Deluge's file index as a string, and SetTorrentFilePriorities matches
                // files by this key. Downloaded bytes are the progress fraction times the size, so
                // 0.25 of a 4000-byte file gives 1000. The priority is Deluge's number read back as
                // the enum value, the reverse of what SetTorrentFilePriorities sends.
                toReturn.Add(new TorrentFile(((int)info[RPC_INDEX]) + "",
                    (String)info[RPC_PATH], (String)info[RPC_PATH], torrent.LocationDir + (String)info[RPC_PATH],
                    (long)info[RPC_SIZE], (long)((double)progress[index] * (long)info[RPC_SIZE]), (Priority)(int)priorities[index]));
               ++index;
            }

            return toReturn;
        }

        /// <summary>
        /// Uploads a file to the Web UI via its upload method.
        /// </summary>
        /// <param name="file">Path to file.</param>
        /// <returns>Formatted array with values to be consumed by Deluge.</returns>
        private JArray UploadFile(String file)
        {
            if (!login)
                Login();
            // Create multipartform request & boundaries and upload the file.
            String requestURL = (settings.Ssl ? "https://" : "http://") + settings.Address + ":" + settings.Port + PATH_TO_UPLOAD;
            // The boundary is the tick count in hex after a run of dashes. This makes it unlikely
            // to appear inside the uploaded file.
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestURL);
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            httpWebRequest.CookieContainer = sessionCookie;
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;

            // Each part delimiter is CRLF, two dashes and the boundary, then CRLF.
            var boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\";filename=\"{1}\"\r\n" + " Content-Type: application/octet-stream\r\n\r\n";
            string formitem = string.Format(formdataTemplate, RPC_FILE, file);
            byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
            // The length must match the bytes written exactly. It counts the file, the part header
            // and the boundary line twice, once for the opening and once for the closing one. The
            // closing boundary carries two extra dashes, which gives the +2.
            httpWebRequest.ContentLength = new FileInfo(file).Length + formitembytes.Length + boundarybytes.Length * 2 + 2;
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                requestStream.Write(formitembytes, 0, formitembytes.Length);
                // The file is read in 4096-byte chunks, so large torrent files are never held in
                // memory whole.
                using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;

                    // Stream file to the Web UI in pieces to save memory.
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                        requestStream.Flush();
                    }
                }
                // The closing delimiter adds "--" after the boundary. That is where the +2 in the
                // content length comes from.
                boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);
            }

            // Get the service response and read to string and JSON-ify it.
            WebResponse webResponse = httpWebRequest.GetResponse();
            String responseLocation = null;
            using (Stream stream = webResponse.GetResponseStream())
            {
                using (GZipInputStream gis = new GZipInputStream(stream))
                {
                    using (StreamReader reader = new System.IO.StreamReader(gis))
                    {
                        var result = reader.ReadToEnd();
                        JObject json = JObject.Parse(result);
                        // The upload endpoint replies with a list of server-side temporary paths.
                        // Only the first is used, and if files is absent or empty the method
                        // returns null.
                        responseLocation = (String)json.SelectToken("files[0]");

                        Console.WriteLine(responseLocation);
                    }
                }
            }

            // If the location provided isn't NULL, then build the object.
            if (responseLocation != null)
            {
                // web.add_torrents takes one argument, a list of {path, options} objects. That
                // list is wrapped again here as the params array, giving [[{path, options}]].
                JArray jsonFile = new JArray();
                JArray innerObject = new JArray();
                JObject jsonObject = new JObject();
                jsonObject.Add("path", responseLocation);
                jsonObject.Add("options", new JArray());
                
                innerObject.Add(jsonObject);
                jsonFile.Add(innerObject);
                return jsonFile;
            }
            else
                return null;
        }

        /// <summary>
        /// Gets the name of the adapter.
        /// </summary>
        /// <returns>JSON-RPC adapter name.</returns>
        public String GetName()
        {
            return ADAPTER_NAME;
        }

        /// <summary>
        /// Retrieves the list of torrents in the Web UI.
        /// </summary>
        /// <returns>List of torrents.</returns>
        public List<Torrent> GetTorrentList()
        {
            try
            {
                JArray jsonParams = new JArray();
                JArray fields = new JArray();
                foreach (String ss in RPC_FIELDS_ARRAY)
                {
                    fields.Add(ss);
                }
                jsonParams.Add(fields);
                // The second argument is the filter. An empty one asks for all torrents.
                jsonParams.Add(new JArray());
                JObject response = MakeRequest(BuildRequest(RPC_METHOD_GET, jsonParams));
                // If MakeRequest fails, response is null. Parsing it throws, and the catch turns
                // that into a null list.
                return ParseJsonRetrieveTorrents(response);
            }
            catch(Exception ex)
            {
                logger.ErrorException("Error getting the torrent list.", ex);
                return null;
            }
        }

        /// <summary>
        /// Can adapter add torrents by file path?
        /// </summary>
        /// <returns></returns>
        public Boolean CanAddTorrentByFile()
        {
            return true;
        }

        /// <summary>
        /// Can adapter add torrents by magnet URL?
        /// </summary>
        /// <returns></returns>
        public Boolean CanAddTorrentByMagnetURL()
        {
            return true;
        }

        /// <summary>
        /// Can adapter add URLs?
        /// </summary>
        /// <returns></returns>
        public Boolean CanAddTorrentByURL()
        {
            return true;
        }

        /// <summary>
        /// Adds a torrent via URL.
        /// </summary>
        /// <param name="url">URL to add.</param>
        /// <returns>Success.</returns>
        public Boolean AddTorrentByURL(String url)
        {
            JArray jsonParams = new JArray();
            jsonParams.Add(url);
            // The empty array is the options argument for the added torrent.
            jsonParams.Add(new JArray());
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_ADD, jsonParams));
            logger.Info("AddTorrentByURL returning: " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Adds a torrent via magnet link.
        /// </summary>
        /// <param name="magnet">URL to add.</param>
        /// <returns>Success.</returns>
        public Boolean AddTorrentByMagnetURL(String magnet)
        {
            JArray jsonParams = new JArray();
            jsonParams.Add(magnet);
            // The empty array is the options argument, the same as for URLs.
            jsonParams.Add(new JArray());
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_ADD_MAGNET, jsonParams));
            logger.Info("AddTorrentByMagnetURL returning: " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Adds a torrent via file path. First uploads the file to deluge's web UI, then adds directly.
        /// </summary>
        /// <param name="file">File path to add.</param>
        /// <returns>Success.</returns>
        public Boolean AddTorrentByFile(String file)
        {
            // If UploadFile returns null, the upload gave no path, so nothing is added.
            JArray upload = UploadFile(file);
            JObject jsonResult = upload == null ? null : MakeRequest(BuildRequest(RPC_METHOD_ADD_FILE, upload));

            return !(jsonResult == null);
        }

        /// <summary>
        /// Removes a torrent.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <param name="removeData">Set TRUE to remove downloaded
        /// data, FALSE otherwise.</param>
        /// <returns>Success.</returns>
        public Boolean RemoveTorrent(Torrent torrent, Boolean removeData)
        {
            JArray jsonParams = new JArray();
            // The remove call takes one id, not a list, followed by the flag for deleting the
            // downloaded data.
            jsonParams.Add(torrent.GetUniqueID());
            jsonParams.Add(removeData);
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_REMOVE, jsonParams));
            logger.Info("RemoveTorrent returning: " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Pauses a torrent.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <returns>Success.</returns>
        public Boolean PauseTorrent(Torrent torrent)
        {
            JArray jsonParams = new JArray();
            JArray array = new JArray();
            // The pause call takes a list of torrent ids, so the single id is wrapped in an array.
            array.Add(torrent.GetUniqueID());
            jsonParams.Add(array);
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_PAUSE, jsonParams));
            logger.Info("PauseTorrent returning: " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Pauses all torrents.
        /// </summary>
        /// <returns>Success.</returns>
        public Boolean PauseAllTorrents()
        {
            // No arguments are sent, so params is an empty array.
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_PAUSE_ALL, null));
            logger.Info("PauseAllTorrents returning: " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Resumes a torrent.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <returns>Success.</returns>
        public Boolean ResumeTorrent(Torrent torrent)
        {
            JArray jsonParams = new JArray();
            JArray array = new JArray();
            // The resume call takes a list of ids, the same as pause.
            array.Add(torrent.GetUniqueID());
            jsonParams.Add(array);
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_RESUME, jsonParams));
            logger.Info("ResumeTorrent returning: " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Resumes all torrents.
        /// </summary>
        /// <returns>Success.</returns>
        public Boolean ResumeAllTorrents()
        {
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_RESUME_ALL, null));
            logger.Info("ResumeAllTorrents returning: " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Does nothing. Operation not supported by Deluge.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <returns>Success.</returns>
        public Boolean StopTorrent(Torrent torrent)
        {
            logger.Info("StopTorrent not supported");
            throw new NotSupportedException("[" + ADAPTER_NAME + "]: operation not supported.");
        }

        /// <summary>
        /// Does nothing. Operation not supported by Deluge.
        /// </summary>
        /// <returns>Success.</returns>
        public Boolean StopAllTorrents()
        {
            logger.Info("StopAllTorrents not supported");
            throw new NotSupportedException("[" + ADAPTER_NAME + "]: operation not supported.");
        }

        /// <summary>
        /// Does nothing. Operation not supported by Deluge.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <param name="forceStart">Start torrent in seeding or no.</param>
        /// <returns>Success.</returns>
        public Boolean StartTorrent(Torrent torrent, Boolean forceStart)
        {
            logger.Info("StartTorrent not supported");
            throw new NotSupportedException("[" + ADAPTER_NAME + "]: operation not supported.");
        }

        /// <summary>
        /// Does nothing. Operation not supported by Deluge.
        /// </summary>
        /// <returns>Success.</returns>
        public Boolean StartAllTorrents()
        {
            logger.Info("StartAllTorrents not supported");
            throw new NotSupportedException("[" + ADAPTER_NAME + "]: operation not supported.");
        }

        /// <summary>
        /// Retrieves the file list for a torrent.
        /// </summary>
        /// <param name="torrent"></param>
        /// <returns></returns>
        public List<TorrentFile> GetTorrentFileList(Torrent torrent)
        {
            JArray jsonParams = new JArray();
            JArray jsonParams2 = new JArray();
            jsonParams2.Add(RPC_DETAILS);
            jsonParams2.Add(RPC_FILEPROGRESS);
            jsonParams2.Add(RPC_FILEPRIORITIES);
            // The arguments are the torrent id, then the list of status keys to return.
            jsonParams.Add(torrent.GetUniqueID());
            jsonParams.Add(jsonParams2);
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_STATUS, jsonParams));

            // If the request failed, jsonResult is null and parsing throws to the caller.
            return ParseJsonFileListing(jsonResult, torrent);
        }

        /// <summary>
        /// Changes the priority of files in a torrent in Deluge.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <param name="forFiles">Files to act on.</param>
        /// <param name="priority">Priority.</param>
        /// <returns>Success.</returns>
        public Boolean SetTorrentFilePriorities(Torrent torrent, List<TorrentFile> forFiles, Priority priority)
        {
            // This fetches the current file list first, so that the list sent covers every file in
            // the torrent.
            List<TorrentFile> files = GetTorrentFileList(torrent);

            JArray jsonParams = new JArray();
            jsonParams.Add(torrent.GetUniqueID());
            JArray fileNum = new JArray();

            foreach (TorrentFile file in files)
            {
                // The full priority list is sent in file order, one entry per file. A file not
                // named in forFiles keeps the priority that Deluge holds for it.
                Priority merp = file.Priority;
                foreach (TorrentFile file2 in forFiles)
                {
                    // Files are matched by key, which is the Deluge file index as a string. A file
                    // in forFiles with no matching key is ignored.
                    if(file2.Key.Equals(file.Key))
                    {
                        merp = priority;
                        break;
                    }
                }

                // The enum's numeric value is sent as the Deluge priority.
                fileNum.Add((int)merp);
            }

            jsonParams.Add(fileNum);
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_SETFILE, jsonParams));
            logger.Info("SetTorrentFilePriorities returning " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Sets upload and download limits.
        /// </summary>
        /// <param name="uploadRate">Upload rate.</param>
        /// <param name="downloadRate">Download rate.</param>
        /// <returns>Success.</returns>
        public Boolean SetTransferRates(int uploadRate, int downloadRate)
        {
            // Deluge expects a certain format (so does Web UI).
            JObject jsonErrata = new JObject();
            // The rates are written to the daemon-wide config as given, with no conversion or
            // range check.
            jsonErrata.Add(RPC_MAXUPLOAD, uploadRate);
            jsonErrata.Add(RPC_MAXDOWNLOAD, downloadRate);

            JArray jsonParams = new JArray();
            jsonParams.Add(jsonErrata);
            
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_SETCONFIG, jsonParams));
            logger.Info("SetTransferRates returning " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Does nothing. Operation not supported by Deluge.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <param name="newLabel">Label to change it to.</param>
        /// <returns>Success.</returns>
        public Boolean SetTorrentLabel(Torrent torrent, String newLabel)
        {
            logger.Info("SetTorrentLabel not supported");
            throw new NotSupportedException("[" + ADAPTER_NAME + "]: operation not supported.");
        }

        /// <summary>
        /// Moves storage of a torrent.
        /// </summary>
        /// <param name="torrent">Torrent to perform action on.</param>
        /// <param name="newLocation">New directory location.</param>
        /// <returns>Success.</returns>
        public Boolean SetDownloadLocation(Torrent torrent, String newLocation)
        {
            JArray jsonParams = new JArray();
            JArray array= new JArray();
            // The move_storage call takes a list of ids followed by the destination path.
            array.Add(torrent.GetUniqueID());
            jsonParams.Add(array);
            jsonParams.Add(newLocation);
            JObject jsonResult = MakeRequest(BuildRequest(RPC_METHOD_MOVESTORAGE, jsonParams));
            logger.Info("SetDownloadLocation returning " + jsonResult);
            return !(jsonResult == null);
        }

        /// <summary>
        /// Retrieves lower resolution icon to display.
        /// </summary>
        /// <returns>The icon.</returns>
        public Image GetSmallIcon()
        {
            var assembly = this.GetType().Assembly;
            // These resource names must match the embedded resources. A missing name gives a null
            // stream, and Image.FromStream throws on it.
            var stream = assembly.GetManifestResourceStream("deluge_adapter.Resources.Deluge_icon.png");
            return Image.FromStream(stream); ;
        }

        /// <summary>
        /// Retrieves higher resolution icon to display.
        /// </summary>
        /// <returns></returns>
        public Image GetBigIcon()
        {
            var assembly = this.GetType().Assembly;
            var stream = assembly.GetManifestResourceStream("deluge_adapter.Resources.Deluge_icon_big.png");
            return Image.FromStream(stream); ;
        }
    }
}
