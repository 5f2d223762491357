/*
 * Checks whether a newer version of the application is available. It takes the current version
 * from the last space-separated word of the main form's title, then fetches a JSON reply from an
 * update server over HTTP that carries a version string and a file path. Both versions are parsed
 * into three numbers and compared. UpdateApplicationThread drives the whole flow: it shows a wait
 * screen, closes it before every outcome, and then either passes both versions and the path to the
 * interface's update routine on the form's UI thread or shows a message.
 * updateApplicationThreadClose is reset when a check starts and set on every exit, so other code
 * can wait for the check to end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace ArchiveViewer
{
    public static class Network
    {
        /// <summary>
        /// Starts signaled, so waiting on it before any check has run returns at once.
        /// </summary>
        public static ManualResetEvent updateApplicationThreadClose = new ManualResetEvent(true);

        /// <summary>
        /// The member names must match the keys in the server's JSON: v holds the version and path
        /// holds the download link.
        /// </summary>
        [DataContract]
        private class UpdateApplication
        {
            [DataMember]
            public string v { get; set; }
            [DataMember]
            public string path { get; set; }
        }

        /// <summary>
        /// Returns 0 when deserialization succeeds and 1 on any exception; on failure obj is left
        /// as a fresh empty instance rather than null.
        /// </summary>
        private static byte StringToObject(string jsonString, out UpdateApplication obj)
        {
            obj = new UpdateApplication();

            DataContractJsonSerializer jsonReader = new DataContractJsonSerializer(typeof(UpdateApplication));
            try
            {
                using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonString)))
                {
                    obj = (UpdateApplication)jsonReader.ReadObject(stream);
                    return 0;
                }
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns 0 only when the string splits into exactly three numbers at its dots. For
        /// example, "1.2.30" cuts "1" at i=1 and "2" at i=3; at the last character i=5 the end is
        /// i+1, giving "30" and so {1,2,30}. An empty string produces no pieces and returns 1, and
        /// on any failure versionValue stays {0}.
        /// </summary>
        public static byte GetVersionValue(string version, out uint[] versionValue)
        {
            versionValue = new uint[1] { 0 };
            List<uint> versionList = new List<uint>();
            int lastReadPosition = 0;
            for (int i = 0; i < version.Length; i++)
            {
                if ((version[i] == '.') || (i == version.Length - 1))
                {
                    string subNumber = string.Empty;
                    // A trailing dot ends the string without a final piece, so "1.2." yields only
                    // two numbers and is rejected.
                    int endPosition = (version[i] == '.') ? i : i + 1;
                    for (int j = lastReadPosition; j < endPosition; j++)
                    {
                        subNumber += version[j];
                    }
                    try
                    {
                        // An empty piece, as from "1..2", or a piece that is not an unsigned
                        // 32-bit number makes Parse throw, which returns 1.
                        versionList.Add(UInt32.Parse(subNumber, CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        return 1;
                    }

                    lastReadPosition = i + 1;
                }
            }
            if (versionList.Count != 3)
            {
                return 1;
            }
            else
            {
                versionValue = new uint[] { 0, 0, 0 };
                for (int i = 0; i < versionList.Count; i++)
                {
                    versionValue[i] = versionList[i];
                }
            }
            return 0;
        }

        /// <summary>
        /// Copies every character after the last space in the title and returns 1 if there is no
        /// space. A title ending in a space gives an empty version, which GetVersionValue then
        /// rejects.
        /// </summary>
        private static byte GetCurrentVersionString(out string version)
        {
            version = string.Empty;
            for (int i = Form1.SelfRef.Text.Length - 1; i >= 0; i--)
            {
                if (Form1.SelfRef.Text[i] == ' ')
                {
                    for (int j = i + 1; j < Form1.SelfRef.Text.Length; j++)
                    {
                        version += Form1.SelfRef.Text[j];
                    }
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Returns 1 when the request fails or exceeds the 5000 ms timeout. Returns 2 when the body
        /// contains "error" or fails to deserialize. Returns 0 with version and link filled in.
        /// </summary>
        private static byte GetStateRequest(out string version, out string link)
        {
            version = link = string.Empty;

            string response;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.update-server.example/release.php?kod=72_prv");
                request.Timeout = 5000;
                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                using (StreamReader stream = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    response = stream.ReadToEnd();
                }
            }
            catch
            {
                return 1;
            }

            UpdateApplication jsonStruct;
            try
            {
                // Any reply containing this substring counts as a server error before parsing is
                // tried.
                if (response.IndexOf("error") != -1)
                {
                    return 2;
                }

                // Throwing routes a parse failure into the same catch, so it also returns 2.
                if (StringToObject(response, out jsonStruct) != 0) throw new Exception();
            }
            catch
            {
                return 2;
            }

            version = jsonStruct.v;
            link= jsonStruct.path;

            return 0;
        }

        public static void UpdateApplicationThread()
        {
            updateApplicationThreadClose.Reset();

            // The wait screen has no cancel button, so the user cannot stop the check.
            Interface.WaitScreenThreadFunc(new Interface.WaitScreenStruct()
            {
                DescriptionText = "Ожидайте",
                ProcentText = string.Empty,
                CancelButtonShow = 0,
                FormHeight = 64
            });

            string serverFileLink;

            string currentVersion;
            uint[] currentVersionValueArray;
            if (GetCurrentVersionString(out currentVersion) == 0)
            {
                if (GetVersionValue(currentVersion, out currentVersionValueArray) != 0)
                {
                    // Each exit asks the wait screen to close and waits up to 2 seconds for it
                    // before showing the message, then signals completion.
                    Interface.waitScreenThreadExit.Set();
                    Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(2));
                    Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка получения текущей версии программы", "Внимание");
                    updateApplicationThreadClose.Set();
                    return;
                }
            }
            else
            {
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(2));
                Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка получения текущей версии программы", "Внимание");
                updateApplicationThreadClose.Set();
                return;
            }

            string serverVersion;
            uint[] serverVersionValueArray;
            if (GetStateRequest(out serverVersion, out serverFileLink) == 0)
            {
                if (GetVersionValue(serverVersion, out serverVersionValueArray) != 0)
                {
                    Interface.waitScreenThreadExit.Set();
                    Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(2));
                    Interface.MessageBoxFunc(Form1.SelfRef, "Приняты некорректные данные", "Внимание");
                    updateApplicationThreadClose.Set();
                    return;
                }
            }
            else
            {
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(2));
                Interface.MessageBoxFunc(Form1.SelfRef, "Данные не получены", "Внимание");
                updateApplicationThreadClose.Set();
                return;
            }
            // Packs each version as major*100000000 + minor*10000 + patch in ulong, so 1.2.30
            // becomes 100020030. The packed order matches field order only while minor and patch
            // stay below 10000.
            if ((((ulong)serverVersionValueArray[0] * 100000000UL) + ((ulong)serverVersionValueArray[1] * 10000UL) + (serverVersionValueArray[2])) > (((ulong)currentVersionValueArray[0] * 100000000UL) + ((ulong)currentVersionValueArray[1] * 10000UL) + (currentVersionValueArray[2])))
            {
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(2));
                // Formats the versions with two-digit major and minor and a four-digit patch, so
                // 1.2.30 becomes "01.02.0030". It then runs the update routine on the UI thread
                // and waits up to asyncTimeWait for it.
                Form1.SelfRef.BeginInvoke(new Interface.UpdateApplicationDelegate(Interface.UpdateApplicationInterface), currentVersionValueArray[0].ToString("00", CultureInfo.InvariantCulture) + '.' + currentVersionValueArray[1].ToString("00", CultureInfo.InvariantCulture) + '.' + currentVersionValueArray[2].ToString("0000", CultureInfo.InvariantCulture), serverVersionValueArray[0].ToString("00", CultureInfo.InvariantCulture) + '.' + serverVersionValueArray[1].ToString("00", CultureInfo.InvariantCulture) + '.' + serverVersionValueArray[2].ToString("0000", CultureInfo.InvariantCulture), serverFileLink).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            }
            else
            {
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(2));
                // Reached when the server version equals the current one or is older.
                Interface.MessageBoxFunc(Form1.SelfRef, "Обновления отсутствуют", "Внимание");
            }

            // Releases anyone waiting for the check to end.
            updateApplicationThreadClose.Set();
        }
    }
}
