/*
 * Adapts a uTorrent WebUI to the ITorrentAdapter interface. It builds query strings against the
 * client's /gui/ endpoint and maps the JSON replies into Torrent and TorrentFile objects. Most
 * network operations go through MakeRequest, which first calls EnsureToken to fetch and cache a
 * token from token.html, then appends that token and an action fragment to the base URL from
 * BuildWebUIUrl. The cached token is shared state: MakeRequest clears it after an empty or
 * invalid-request reply, so the next call fetches a fresh one. Init must run before any request,
 * because the URL, credentials and SSL choice all come from the stored settings.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Collections.Generic;
using mp_torrent.BackEnd;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System.Reflection;
using System.Drawing;

namespace torrent_adapter_uTorrent
{
    /// <summary>
    /// Instance state is only the settings and the cached token; all protocol fragments and field
    /// indexes are static.
    /// </summary>
    public class uTorrentAdapter : ITorrentAdapter
    {
        //Logging
        private static Logger logger = LogManager.GetCurrentClassLogger();

        //Adapter constants
        private static string ADAPTER_NAME = "uTorrent";
        //URL to uTorrent's webUI
        private static string RPC_URL_GUI = "/gui/";
        //uTorrent token
        private static string RPC_URL_TOKENHTML = "token.html";
        //Adapter constants for retrieving torrent list
        private static string RPC_URL_HASH = "&hash=";
        /// <summary>
        /// Every request URL carries ?token= plus the cached token first, which is why the action
        /// fragments below all begin with &amp; and can be appended after it.
        /// </summary>
        private static string RPC_URL_TOKEN = "?token=";
        private static string RPC_URL_LIST = "&list=1";
        private static string RPC_URL_FILES = "&action=getfiles";
        private static string RPC_URL_ADD_BY_URL = "&action=add-url&s=";
        private static string RPC_URL_ADD_BY_FILE = "&action=add-file";        
        private static string RPC_URL_REMOVE = "&action=remove";
        private static string RPC_URL_REMOVE_DATA = "&action=removedata";
        private static string RPC_URL_PAUSE = "&action=pause";
        private static string RPC_URL_RESUME = "&action=unpause";
        private static string RPC_URL_STOP = "&action=stop";
        private static string RPC_URL_START = "&action=start";
        private static string RPC_URL_FORCESTART = "&action=forcestart";
        /// <summary>
        /// Sends two settings in one request: ul_auto_throttle is set to 0, then max_ul_rate takes
        /// the upload value appended here, and RPC_URL_SETRATE2 carries the download value.
        /// </summary>
        private static string RPC_URL_SETRATE1 = "&action=setsetting&s=ul_auto_throttle&v=0&s=max_ul_rate&v=";
        private static string RPC_URL_SETRATE2 = "&s=max_dl_rate&v=";
        /// <summary>
        /// setprio takes one &amp;p= value followed by any number of &amp;f= file indexes, as
        /// SetTorrentFilePriorities builds them.
        /// </summary>
        private static string RPC_URL_SETPRIO1 = "&action=setprio";
        private static string RPC_URL_SETPRIO2 = "&p="; //priority
        private static string RPC_URL_SETPRIO3 = "&f="; //file
        private static string RPC_URL_SETLABEL1 = "&action=setprops";
        private static string RPC_URL_SETLABEL2 = "&s=label&v=";
        private static string RPC_TORRENTS = "torrents"; //JSON object for uTorrent's torrent list
        private static string RPC_FILE = "torrent_file";
        private static string RPC_FILES = "files"; //JSON object for a torrent's file list
        //Indexes of fields in the torrent list
        private static int RPC_HASH_IDX = 0;
        /// <summary>
        /// Positions inside each per-torrent array of the torrents list; download speed is read
        /// from position 9 and upload speed from 8.
        /// </summary>
        private static int RPC_STATUS_IDX = 1;
        private static int RPC_NAME_IDX = 2;
        private static int RPC_SIZE_IDX = 3;
        /// <summary>
        /// A value out of 1000: ParseJsonRetrieveTorrents treats exactly 1000 as finished and
        /// divides by 1000f to get the progress fraction.
        /// </summary>
        private static int RPC_PARTDONE = 4;
        private static int RPC_DOWNLOADED_IDX = 5;
        private static int RPC_UPLOADED_IDX = 6;
        private static int RPC_DOWNLOADSPEED_IDX = 9;
        private static int RPC_UPLOADSPEED_IDX = 8;
        private static int RPC_ETA_IDX = 10;
        private static int RPC_LABEL_IDX = 11;
        private static int RPC_PEERSCONNECTED_IDX = 12;
        private static int RPC_PEERSINSWARM_IDX = 13;
        private static int RPC_SEEDSCONNECTED_IDX = 14;
        private static int RPC_SEEDSINSWARM_IDX = 15;
        private static int RPC_AVAILABILITY_IDX = 16;
        //Indexes of fields in the torrent file list
        private static int RPC_FILENAME_IDX = 0;
        /// <summary>
        /// Positions inside each per-file row of the getfiles reply.
        /// </summary>
        private static int RPC_FILESIZE_IDX = 1;
        private static int RPC_FILEDOWNLOADED_IDX = 2;
        private static int RPC_FILEPRIORITY_IDX = 3;

        //Settings
        private TorrentAdapterSettings settings;
        /// <summary>
        /// Token scraped from token.html; null means EnsureToken will fetch it again, and
        /// MakeRequest sets it back to null after an empty or invalid-request reply.
        /// </summary>
        private string authtoken;

        public uTorrentAdapter()
        {
        }

        /// <summary>
        /// Must run before any request: BuildWebUIUrl and CreateWebRequest dereference settings, so
        /// an earlier call inside MakeRequest throws NullReferenceException, which is caught and
        /// logged as a null result.
        /// </summary>
        public void Init(TorrentAdapterSettings settings)
        {
            this.settings = settings;
        }

        public string GetName()
        {
            return ADAPTER_NAME;
        }

        /// <summary>
        /// A null reply from MakeRequest makes the parser throw, which lands in the catch, so any
        /// failure returns null while a client with no torrents gives an empty list.
        /// </summary>
        public List<Torrent> GetTorrentList()
        {
            try
            {
                JObject response = MakeRequest(RPC_URL_LIST);
                Console.WriteLine(response);
                return ParseJsonRetrieveTorrents(response);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error getting torrent list", ex);
            }
            return null;
        }
        
        /// <summary>
        /// Asks getfiles for this torrent's hash and passes the reply's files member on; a null
        /// reply or an unexpected shape throws into the catch and the method returns null.
        /// </summary>
        public List<TorrentFile> GetTorrentFileList(Torrent torrent)
        {
            try
            {
                JObject response = MakeRequest(RPC_URL_FILES + RPC_URL_HASH + torrent.GetUniqueID());
                Console.WriteLine(response);
                return ParseJsonFileListing((JArray)response[RPC_FILES], torrent);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error getting torrent file list", ex);
            }
            return null;
        }

        /// <summary>
        /// Single-torrent actions follow this pattern: action fragment, &amp;hash= and the
        /// torrent's unique ID; true only means MakeRequest got a parseable JSON reply.
        /// </summary>
        public bool ResumeTorrent(Torrent torrent)
        {
            JObject response = MakeRequest(RPC_URL_RESUME + RPC_URL_HASH + torrent.GetUniqueID());
            logger.Info("ResumeTorrent request result: " + response);
            return response != null;
        }

        /// <summary>
        /// GetAllHashes gives null when listing fails, so the action is skipped and false returned;
        /// with zero torrents it gives an empty string and the bare action is still sent.
        /// </summary>
        public bool ResumeAllTorrents()
        {
            string hashes = GetAllHashes();
            JObject response = hashes == null ? null : MakeRequest(RPC_URL_RESUME + hashes);
            logger.Info("ResumeAllTorrents request result: " + response);
            return response != null;
        }

        public bool StopTorrent(Torrent torrent)
        {
            // Stop is a separate WebUI action from pause; both take the same hash parameter.
            JObject response = MakeRequest(RPC_URL_STOP + RPC_URL_HASH + torrent.GetUniqueID());
            logger.Info("StopTorrent request result: " + response);
            return response != null;
        }

        public bool StopAllTorrents()
        {
            string hashes = GetAllHashes();
            JObject response = hashes == null ? null : MakeRequest(RPC_URL_STOP + hashes);
            logger.Info("StopAllTorrents request result: " + response);
            return response != null;
        }

        public bool PauseTorrent(Torrent torrent)
        {
            JObject response = MakeRequest(RPC_URL_PAUSE + RPC_URL_HASH + torrent.GetUniqueID());
            logger.Info("PauseTorrent request result: " + response);
            return response != null;
        }

        public bool PauseAllTorrents()
        {
            string hashes = GetAllHashes();
            JObject response = hashes == null ? null : MakeRequest(RPC_URL_PAUSE + hashes);
            logger.Info("PauseAllTorrents request result: " + response);
            return response != null;
        }

        /// <summary>
        /// The flag only selects between the forcestart and start fragments; both target one hash.
        /// </summary>
        public bool StartTorrent(Torrent torrent, bool forceStart)
        {
            JObject response;
            if (forceStart)
            {
                response = MakeRequest(RPC_URL_FORCESTART + RPC_URL_HASH + torrent.GetUniqueID());
            }
            else
            {
                response = MakeRequest(RPC_URL_START + RPC_URL_HASH + torrent.GetUniqueID());
            }
            logger.Info("StartTorrent request result: " + response);
            return response != null;
        }

        public bool StartAllTorrents()
        {
            // Starting all uses the plain start action, never forcestart.
            string hashes = GetAllHashes();
            JObject response = hashes == null ? null : MakeRequest(RPC_URL_START + hashes);
            logger.Info("StartAllTorrents request result: " + response);
            return response != null;
        }

        public bool RemoveTorrent(Torrent torrent, bool removeData)
        {
            JObject response;
            if (removeData)
            {
                // removedata asks the client to delete downloaded data as well, while remove drops
                // only the torrent entry.
                response = MakeRequest(RPC_URL_REMOVE_DATA + RPC_URL_HASH + torrent.GetUniqueID());
            }
            else
            {
                response = MakeRequest(RPC_URL_REMOVE + RPC_URL_HASH + torrent.GetUniqueID());
            }
            logger.Info("RemoveTorrent request result: " + response);
            return response != null;
        }

        /// <summary>
        /// All three add capabilities are reported as available unconditionally.
        /// </summary>
        public bool CanAddTorrentByFile()
        {
            return true;
        }

        public bool CanAddTorrentByMagnetURL()
        {
            return true;
        }

        public bool CanAddTorrentByURL()
        {
            return true;
        }

        /// <summary>
        /// Unlike the other actions this goes through UploadTorrentFile, whose exceptions, such as
        /// a missing file or a network error, are not caught here and reach the caller.
        /// </summary>
        public bool AddTorrentByFile(string file)
        {
            JObject response = UploadTorrentFile(file);
            logger.Info("AddTorrentByFile request result: " + response);
            return response != null;
        }

        public bool AddTorrentByURL(string url)
        {
            // The URL or magnet is escaped after s=, so an '&' inside it stays part of it.
            JObject response = MakeRequest(RPC_URL_ADD_BY_URL + Uri.EscapeDataString(url));
            logger.Info("AddTorrentByURL request result: " + response);
            return response != null;
        }

        /// <summary>
        /// Magnets use the same add-url action as plain URLs; escaping keeps the magnet's own &amp;
        /// and = characters inside the s= value.
        /// </summary>
        public bool AddTorrentByMagnetURL(string magnet)
        {
            JObject response = MakeRequest(RPC_URL_ADD_BY_URL + Uri.EscapeDataString(magnet));
            logger.Info("AddTorrentByMagnetURL request result: " + response);
            return response != null;
        }

        public bool SetTorrentLabel(Torrent torrent, string newLabel)
        {
            // The label is escaped for the same reason, so spaces or & in it do not split the
            // query.
            JObject response = MakeRequest(RPC_URL_SETLABEL1 + RPC_URL_HASH + torrent.GetUniqueID() + RPC_URL_SETLABEL2 + Uri.EscapeDataString(newLabel));
            logger.Info("SetTorrentLabel request result: " + response);
            return response != null;
        }

        public bool SetTransferRates(int uploadRate, int downloadRate)
        {
            // Rates are inserted as plain integers; for example 50 and 200 end the URL with
            // max_ul_rate&v=50&s=max_dl_rate&v=200.
            JObject response = MakeRequest(RPC_URL_SETRATE1 + uploadRate + RPC_URL_SETRATE2 + downloadRate);
            logger.Info("SetTransferRates request result: " + response);
            return response != null;
        }

        public bool SetTorrentFilePriorities(Torrent torrent, List<TorrentFile> forFiles, Priority priority)
        {
            // Example: High for files with keys 0 and 2 yields &p=3&f=0&f=2, sent after setprio
            // and the hash. An empty file list sends only &p=.
            String urlToAppend = RPC_URL_SETPRIO2 + ConvertPriority(priority);
            foreach (TorrentFile file in forFiles)
            {
                // File keys are the row positions that ParseJsonFileListing assigned, in the order
                // of the getfiles reply.
                urlToAppend = urlToAppend + RPC_URL_SETPRIO3 + file.Key;
            }

            JObject response = MakeRequest(RPC_URL_SETPRIO1 + RPC_URL_HASH + torrent.GetUniqueID() + urlToAppend);
            logger.Info("SetTorrentFilePriorities request result: " + response);
            return response != null;
        }

        public bool SetDownloadLocation(Torrent torrent, string newLocation)
        {
            logger.Info("SetDownloadLocation not supported");
            // Always throws; callers must be ready for NotSupportedException, not a false result.
            throw new NotSupportedException("[" + ADAPTER_NAME + "]: operation not supported.");
        }

        /// <summary>
        /// Posts the .torrent file as multipart/form-data in the torrent_file field to the add-file
        /// action using the cached token. Unlike MakeRequest it neither clears the token on a bad
        /// reply nor catches network or parse errors.
        /// </summary>
        public JObject UploadTorrentFile(string file)
        {
            EnsureToken();

            string url = BuildWebUIUrl() + RPC_URL_TOKEN + authtoken + RPC_URL_ADD_BY_FILE;
            // The boundary comes from the current tick count in hex, so each upload gets a fresh
            // marker.
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webRequest.Method = "POST";
            String username = settings.Username;
            String password = settings.Password;
            String domain = "";
            webRequest.Credentials = new NetworkCredential(username, password, domain);
            // Same 2000 ms timeout that CreateWebRequest uses.
            webRequest.Timeout = 2000;

            //Build up the post message header
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\";filename=\"{1}\"\r\n Content-Type: application/octet-stream\r\n\r\n";
            string formitem = string.Format(formdataTemplate, RPC_FILE, file);
            byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
            // ContentLength must be set before GetRequestStream and must equal the bytes written.
            // Those are the file length, the part header, the opening boundary, and the closing
            // boundary, which is two bytes longer because of its trailing --.
            webRequest.ContentLength = (new FileInfo(file).Length) + formitembytes.Length + (boundarybytes.Length * 2) + 2;

            //Write out the form data to the request
            using (Stream requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                requestStream.Write(formitembytes, 0, formitembytes.Length); 

                // This is a file upload
                using (FileStream inStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // Copies the file in 4096-byte chunks; if a read or write fails, the error is
                    // logged, the loop ends, and the closing boundary is still written.
                    byte[] bytes = new byte[4096];
                    int bytesWritten = 0;
                    try
                    {
                        while ((bytesWritten = inStream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            requestStream.Write(bytes, 0, bytesWritten);
                            requestStream.Flush();
                        }
                    }
                    catch(Exception ex)
                    {
                        logger.ErrorException("Error uploading file", ex);
                    }
                }

                //Close
                boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);
            }

            //Open request
            WebResponse webResponse = webRequest.GetResponse();
            using(Stream requestResponse = webResponse.GetResponseStream())
            {
                using(StreamReader responseReader = new StreamReader(requestResponse))
                {
                    String webResponseString = responseReader.ReadToEnd();
                    // The reply is parsed as JSON directly; a non-JSON body makes JObject.Parse
                    // throw to the caller.
                    JObject result = JObject.Parse(webResponseString);

                    return result;
                }
            }
        }

        /// <summary>
        /// Builds one &amp;hash= pair per listed torrent, so the *All* actions hit every torrent in
        /// a single request. It costs an extra list request, and an empty list yields an empty
        /// string; with no list from the client it gives null, and the action is not sent.
        /// </summary>
        private string GetAllHashes()
        {
            JObject response = MakeRequest(RPC_URL_LIST);
            if (response == null)
                return null;
            // This runs outside any try block, so malformed list JSON throws up to the *All*
            // method that called it.
            List<Torrent> torrents = ParseJsonRetrieveTorrents(response);
            string resultString = "";

            foreach (var t in torrents)
            {
                // Two torrents with hashes A and B give "&hash=A&hash=B".
                resultString = resultString + RPC_URL_HASH + t.GetUniqueID();
            }

            return resultString;
        }

      /// <summary>
      /// Reads each torrents entry by fixed position into the Torrent constructor; the index counts
      /// up from 0 in reply order.
      /// </summary>
      private List<Torrent> ParseJsonRetrieveTorrents(JObject response)
      {
         List<Torrent> ret = new List<Torrent>();

         int index = 0;
         JArray torrents = (JArray)response.SelectToken(RPC_TORRENTS);
         foreach (JArray t in torrents)
         {
            // Example: 1000 marks the torrent finished with progress 1.0, while 425 gives
            // unfinished and 0.425.
            bool isFinished = (((long)t[RPC_PARTDONE]) == 1000);
            // Example: 65536 gives 1.0 and 32768 gives 0.5; anything above 65536 is capped to 1 by
            // the Math.Min below.
            float availability = ((int) t[RPC_AVAILABILITY_IDX]) / 65536f;
            // For a finished torrent the swarm count is taken from seeds in swarm, otherwise from
            // peers in swarm; the label is trimmed of surrounding whitespace.
            Torrent torrent = new Torrent(index,
              (string)t[RPC_HASH_IDX],
              (string)t[RPC_NAME_IDX],
              ConvertUtorrentStatus((int)t[RPC_STATUS_IDX], isFinished),
              "", //lastError
              (int)t[RPC_DOWNLOADSPEED_IDX],
              (int)t[RPC_UPLOADSPEED_IDX],
              (int)t[RPC_SEEDSCONNECTED_IDX],
              (int)t[RPC_PEERSCONNECTED_IDX],
              isFinished ? (int)t[RPC_SEEDSINSWARM_IDX] : (int)t[RPC_PEERSINSWARM_IDX],
              0, //activeEstimation
              (int)t[RPC_ETA_IDX],
              (long)t[RPC_DOWNLOADED_IDX],
              (long)t[RPC_UPLOADED_IDX],
              (long)t[RPC_SIZE_IDX],
              (long)t[RPC_PARTDONE] / 1000f,
              Math.Min(availability, 1f),
              ((string)t[RPC_LABEL_IDX]).Trim(),
              default(DateTime)
            );
            ret.Add(torrent);
            index++;
         }

         return ret;
      }

        private List<TorrentFile> ParseJsonFileListing(JArray results, Torrent torrent)
        {
            List<TorrentFile> ret = new List<TorrentFile>();

            // Paths are only built when the torrent has a non-empty LocationDir; otherwise both
            // path arguments are null.
            bool isBaseDirCorrect = (torrent != null && torrent.LocationDir != null && !torrent.LocationDir.Equals(""));
            // With the separator fixed at "/", the conditionals below replace backslashes, so
            // dir\a.mkv becomes dir/a.mkv. The full path appends that directly to LocationDir with
            // no separator added between them.
            string baseDirSeparator = "/";
            
            // Element 1 of the files array holds the per-file rows that the loop walks.
            JArray files = (JArray)results[1];
            int index = 0;
            foreach(var f in files)
            {
                Console.WriteLine(f);
                // The key is the row's position as a string, which SetTorrentFilePriorities later
                // sends back as an &f= index.
                TorrentFile torrentFile = new TorrentFile(
                    index + "", //key
                    (string)f[RPC_FILENAME_IDX], //name
                    isBaseDirCorrect ? ((string)f[RPC_FILENAME_IDX]).Replace(baseDirSeparator.Equals("/") ? "\\" : "/", baseDirSeparator) : null, //path
                    isBaseDirCorrect ? torrent.LocationDir + ((string)f[RPC_FILENAME_IDX]).Replace(baseDirSeparator.Equals("/") ? "\\" : "/", baseDirSeparator) : null, //baseDir + path
                    (long)f[RPC_FILESIZE_IDX], //size
                    (long)f[RPC_FILEDOWNLOADED_IDX], //downloaded 
                    ConvertUtorrentPriority((int)f[RPC_FILEPRIORITY_IDX]) //priority
                    );
                ret.Add(torrentFile);
                index++;
            }

            return ret;
        }

        public JObject MakeRequest(string data)
        {
            // ServicePointManager is static, so this turns off the Expect: 100-continue handshake
            // for the whole process, not just these requests.
            System.Net.ServicePointManager.Expect100Continue = false;
            try 
            { 
                EnsureToken();
                
                HttpWebRequest request = CreateWebRequest(BuildWebUIUrl() + RPC_URL_TOKEN + authtoken + data);
                using (Stream responseStream = request.GetResponse().GetResponseStream())
                {
                    using (StreamReader responseReader = new StreamReader(responseStream))
                    {
                        String webResponse = responseReader.ReadToEnd();
                        Console.Write(webResponse);

                        //Possible results
                        if (webResponse.Equals("") || webResponse.Equals("invalid request\n"))
                        {
                            authtoken = null;
                            return null;
                        }

                        JObject result = JObject.Parse(webResponse);
                        return result;
                    }
                }
            }
            catch(Exception ex)
            {
                // Token fetch failures, HTTP errors and JSON parse errors all end here, so callers
                // only ever see null rather than an exception.
                logger.ErrorException("Error doing web request", ex);
                return null;
            }
        }

        public string BuildWebUIUrl()
        {
            // Address and port are inserted as given between the scheme and /gui/, and the result
            // always ends with that slash, ready for token.html or a query string.
            return (settings.Ssl ? "https://" : "http://") + settings.Address + ":" + settings.Port + RPC_URL_GUI;
        }

        private HttpWebRequest CreateWebRequest(string url)
        {
            String domain = "";
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            // Credentials use an empty domain, and the 2000 ms timeout applies to every request
            // built here.
            request.Credentials = new NetworkCredential(settings.Username, settings.Password, domain);
            request.Timeout = 2000;
            return request;
        }

        /// <summary>
        /// Ensure there is an authtoken for WebUI requests.
        /// </summary>
        public void EnsureToken()
        {
            logger.Debug("Entering ensureToken");

            // Fetches only when no token is cached, so a stale token stays in use until
            // MakeRequest clears it.
            if (authtoken == null)
            {
                HttpWebRequest request = CreateWebRequest(BuildWebUIUrl() + RPC_URL_TOKENHTML);
                // The status checks and the body read each call GetResponse on the same request;
                // an error status surfaces from GetResponse as a WebException to the caller.
                if (((HttpWebResponse)request.GetResponse()).StatusCode == HttpStatusCode.Unauthorized)
                {
                    logger.Error("Auth denied (401)");
                }
                if (((HttpWebResponse)request.GetResponse()).StatusCode == HttpStatusCode.NotFound)
                {
                    logger.Error("Not found (404)");
                }

                using (Stream responseStream = request.GetResponse().GetResponseStream())
                {
                    using (StreamReader responseReader = new StreamReader(responseStream))
                    {
                        String response = responseReader.ReadToEnd();
                        // The lazy pattern strips every HTML tag and Trim removes surrounding
                        // whitespace, so "<div id='token'>abc</div>" leaves "abc".
                        Regex reg = new Regex(@"\<.*?>");
                        authtoken = reg.Replace(response, "").Trim();
                    }
                }
            }
        }

      private TorrentStatus ConvertUtorrentStatus(int uStatus, bool finished)
      {
        TorrentStatus status;
        // The 1 bit is checked first: with it set, the 32 bit gives Stopped, otherwise finished
        // picks Seeding or Downloading. Without it, 2, 16 and 128 are tested in that order and
        // anything else is Paused. Example: 33 gives Stopped, 137 gives Downloading when
        // unfinished, and 130 gives Checking.
        if ((uStatus & 1) == 1) {
          if ((uStatus & 32) == 32) {
            status = TorrentStatus.Stopped;
          } else if (finished) {
            status = TorrentStatus.Seeding;
          } else {
            status = TorrentStatus.Downloading;
          }
        } else if ((uStatus & 2) == 2) {
          status = TorrentStatus.Checking;
        } else if ((uStatus & 16) == 16) {
          status = TorrentStatus.Error;
        } else if ((uStatus & 128) == 128) {
          status = TorrentStatus.Queued;
        } else {
          status = TorrentStatus.Paused;
        }

          logger.Info("Converted uTorrent status from " + uStatus + " to " + status);
        return status;
      }

        /*
         * 0=don't download, 1=normal, 2=high,3=maximum 
         */
        private Priority ConvertUtorrentPriority(int code)
        {
            Priority converted;
            // Mapping: 0 to Off, 1 to Normal, 3 to High, and 2 or any other code to Low.
            switch (code)
            {
                case 0:
                    converted = Priority.Off;
                    break;
                case 1:
                    converted = Priority.Normal;
                    break;
                case 3: 
                    converted = Priority.High;
                    break;
                default:
                    converted = Priority.Low;
                    break;
            }

            logger.Info("Converted uTorrent priority from " + code + " to " + converted);
            return converted;
        }

        /*
         * 0=don't download, 1=normal, 2=high,3=maximum 
         */
        private int ConvertPriority(Priority newPriority)
        {
            int converted;
            // Reverse mapping: Off to 0, Normal to 1, High to 3, and Low or any other value to 2,
            // so Low round-trips through code 2.
            switch (newPriority)
            {
                case Priority.Off:
                    converted = 0;
                    break;
                case Priority.Normal:
                    converted = 1;
                    break;
                case Priority.High:
                    converted = 3;
                    break;
                default:
                    converted = 2;
                    break;
            }

            logger.Info("Converted priority from " + newPriority + " to " + converted);
            return converted;
        }

        public Image GetSmallIcon()
        {
            // Loads the embedded PNG by manifest resource name; if the name does not match,
            // GetManifestResourceStream returns null and Image.FromStream throws. The stream is
            // left open, which GDI+ needs for the image's lifetime.
            Stream iconStream = GetType().Assembly.GetManifestResourceStream("uTorrent_adapter.Resources.uTorrent_icon.png");
            Image icon = Image.FromStream(iconStream);
            return icon;
        }

        public Image GetBigIcon()
        {
            // Same lookup for the larger icon; the resource name differs only in its _big suffix.
            Stream iconStream = GetType().Assembly.GetManifestResourceStream("uTorrent_adapter.Resources.uTorrent_icon_big.png");
            Image icon = Image.FromStream(iconStream);
            return icon;
        }
    }
}
