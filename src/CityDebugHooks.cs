/*
 * Debug and QA hooks for the city game: they toggle cloud sync, copy, load, download and upload
 * the local user blob, and run every integration test in sequence. The blob helpers each build
 * their own SVBlobIO over the "UserBlob" store and work through its contents or the file path it
 * exposes. The coroutines report to an optional OutputCall as "true\n" or "false\n", or as JSON of
 * per-test results. Integration tests run on a shared singleton instance, whose fields hold the
 * last JSON result and a finished flag.
 */
using Wellezo.ATF;
using System.Collections;
using UnityEngine;
using Wellezo.Core.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Wellezo.Core.UnityUtil;

public class CityDebugHooks : MonoBehaviour
{
    private string _testResultJSON = null;
    private bool _integrationTestsFinished = false;

    public static CityDebugHooks Instance
    {
        get
        {
            return SVSingleton<CityDebugHooks>.Get();
        }
    }
    /// <summary>
    /// Needs an SVCloudSyncV3 in the scene; if there is none, FindObjectOfType returns null and
    /// reading IsEnabled throws.
    /// </summary>
    public static bool IsCloudSyncEnabled()
    {
        SVCloudSyncV3 instance = GameObject.FindObjectOfType<SVCloudSyncV3>();
        return instance.IsEnabled;
    }

    public static void SetCloudSyncEnabled(bool enabled)
    {
        SVCloudSyncV3 instance = GameObject.FindObjectOfType<SVCloudSyncV3>();
        instance.IsEnabled = enabled;
        // The saved preference is inverted: enabling stores 0 and disabling stores 1 under
        // "CloudSyncDisabled".
        PlayerPrefs.SetInt("CloudSyncDisabled", enabled ? 0 : 1);
    }

    static CityDebugHooks()
    {}

    /// <summary>
    /// A new SVBlobIO is built on every access just to read the path of the user blob file.
    /// </summary>
    private static string filePath { get { return new SVBlobIO("UserBlob", true).FilePath; } }
    /// <summary>
    /// Copies the user blob file next to itself under fileName, overwriting any existing copy; for
    /// example, fileName "backup.txt" becomes the blob's directory plus "/backup.txt". Returns
    /// false if the blob file is missing or the copy throws.
    /// </summary>
    public static bool SaveUserBlob(string fileName)
    {
        string blobFilePath = fileName;

        //save the current blob to local directory
        SVBlobIO blobIO = new SVBlobIO("UserBlob", true);
        // Reads from local storage before the copy, so the file at filePath is touched first.
        blobIO.ReadContentsFromLocalStorageImmediate(false);

        string directory = System.IO.Path.GetDirectoryName(filePath);
        blobFilePath = directory + "/" + blobFilePath;

        try
        {
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Copy(filePath, blobFilePath, true);
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Waits for the request, then writes the raw bytes to the user blob path, or to pathToCopyTo
    /// under persistentDataPath when that is given.
    /// </summary>
    private IEnumerator downloadBlob(WWW www,OutputCall output, string pathToCopyTo = null,bool compress = false)
    {
        yield return www;
        string finalPathToCopyTo;
        if (pathToCopyTo == null)
        {
            finalPathToCopyTo = filePath;
        }
        else
        {
            finalPathToCopyTo = System.IO.Path.Combine(Application.persistentDataPath,pathToCopyTo);
        }
        
        if (www.text.StartsWith("<!"))
        {
            output("false\n");
            throw new System.ApplicationException("Blob failed to be copied from file server. Server returned a response that has a header in it.");
        }


        if (www.error == null)
        {
            // Get the bytes from the downloaded blob
            byte[] datas = www.bytes;

            // Write them to the target file.
            using (var fs = System.IO.File.Open(finalPathToCopyTo, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
            {
                fs.Write(datas, 0, datas.Length);
            }

            // When compress is set, the text of the "JSONBlob" file under persistentDataPath is
            // loaded as the user blob's contents and written back through SVBlobIO.
            if (compress)
            {
                SVBlobIO blobIO = new SVBlobIO("UserBlob", true);
                blobIO.Contents = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "JSONBlob"));
                blobIO.WriteContentsToLocalStorageImmediate();
            }

            output("true\n");
        }
        else
        {
            output("false\n");
            throw new System.ApplicationException("Blob failed to be copied from file server. An error occurred while pulling from the server.");
        }
    }

    /// <summary>
    /// Replaces the user blob with a bundled text asset and reports through output only when one is
    /// given. It does all its work before its first step ends.
    /// </summary>
    public static IEnumerator LoadTestBlob(string blobName, OutputCall output = null)
    {
        var blobIO = new SVBlobIO("UserBlob", true);
        
        // Remove any .txt from the name.
        string filename = "TestBlobs/" + blobName.Replace(".txt",String.Empty);
        var textAssetFile = SVAssetManager.Load<TextAsset>(filename);
        
        if (textAssetFile == null)
        {
            Debug.LogError("Could not find file " + filename);
            if (output != null)
            {
                output("false\n");
            }
        }
        else
        {
            // Compressed contents are cleared first, so only the new plain text is written.
            blobIO.CompressedContents = null;
            blobIO.Contents = textAssetFile.text;
            blobIO.WriteContentsToLocalStorageImmediate();
            if (output != null)
            {
                output("true\n");
            }
        }
        yield break;
    }

    public static IEnumerator UploadBlob(string blobFileName, bool sendCompressed)
    {
        var blobIO = new SVBlobIO("UserBlob",true);
        // The blob is read before upload, with the flag set to the inverse of sendCompressed;
        // whatever is in CompressedContents is then posted as the "fileUpload" field.
        blobIO.ReadContentsFromLocalStorageImmediate(!sendCompressed);

        WWWForm form = new WWWForm();
        form.AddBinaryData("fileUpload", blobIO.CompressedContents, blobFileName);
        WWW www = new WWW((string)SVProtoDatabase.GetSetting("QABlobUploadUrl"), form);

        // Polls every 0.2 seconds and stops as soon as the request is done or reports an error.
        while (!www.isDone &&
               string.IsNullOrEmpty(www.error))
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            throw new System.ApplicationException("Blob failed to be upload to the file server");
        }
    }

    /// <summary>
    /// Returns the non-abstract classes derived from baseType that are declared in baseType's own
    /// assembly.
    /// </summary>
    public static IEnumerable<System.Type> GetDerivedTypes(System.Type baseType)
    {
        Assembly[] asm = AppDomain.CurrentDomain.GetAssemblies();
        IEnumerable<System.Type> derivedTypes = null;
        foreach (Assembly assembly in asm)
        {
            derivedTypes = assembly
                .GetTypes()
                .Where(x => x.IsSubclassOf(baseType));
        }

        derivedTypes = Assembly.GetAssembly(baseType).GetTypes().Where(theType => theType.IsClass && !theType.IsAbstract && theType.IsSubclassOf(baseType));
        return derivedTypes;
    }

    public void RunIntegrationTests(OutputCall output = null , bool bGenerateJSON = false,bool logResults = false)
    {
        StartCoroutine(RunIntegrationTestHelper(output,bGenerateJSON,logResults));
    }

    /// <summary>
    /// Each test type becomes a component on one new GameObject, and the loop yields frame by frame
    /// until that test reports Finished before the next one starts.
    /// </summary>
    private IEnumerator RunIntegrationTestHelper(OutputCall output, bool bGenerateJSON = false, bool logResults = false)
    {
        if (CityLoggingManager.Instance != null)
        {
            CityLoggingManager.Instance.LoggingEnabled = true;
        }

        _integrationTestsFinished = false;
        bool result = true;
        IEnumerable<System.Type> typesUnsorted = GetDerivedTypes(typeof(BaseIntegrationTest));
        List<System.Type> types = new List<System.Type>();
        foreach (System.Type type in typesUnsorted)
        {
            types.Add(type);
        }

        // Sorting by simple name fixes the run order.
        types.Sort((a, b) => a.Name.CompareTo(b.Name));


        GameObject go = new GameObject();
        Dictionary<string, string> dTestResults = null;
        dTestResults = new Dictionary<string, string>();
        foreach (System.Type type in types)
        {
            System.Object o = go.AddComponent(type) as System.Object;
            BaseIntegrationTest test = o as BaseIntegrationTest;
            DateTime startTime = SVDateTime.Now;
            while(!test.Finished)
            {
                yield return null;
            }
            // Collects up to 100 error-type log entries written since this test started; they are
            // added to the result only when the test has failOnError set.
            List<CityLogMessage> errorLogs = CityLoggingManager.Instance.GetLogs(100, CityLoggingManager.ERROR_TYPE_LIST, string.Empty, startTime);
            string errorString = CityLoggingManager.Instance.GetLogStringFromList(errorLogs);
           // The overall result is the AND of every test's Passed. With no tests it stays true.
           result =  result && test.Passed;
           // The value is the bool text of PassedIgnoringErrors, such as "True", optionally
           // followed by ";" and the error text. Two test types with the same simple name make Add
           // throw.
           dTestResults.Add(type.Name, string.Empty + test.PassedIgnoringErrors + (test.failOnError? ";" + errorString:string.Empty));
            Destroy(test);
        }
        
        
        _integrationTestsFinished = true;
        string jsonResult = UnityUtil.Json.Serialize(dTestResults);
        _testResultJSON = jsonResult;
        if (result)
        {
            // IntegrationTest.Pass is called only when every test passed.
            IntegrationTest.Pass(this.gameObject);
        }

        if (output != null)
        {
            if (bGenerateJSON)
            {
                output(jsonResult + "\n");
            }
            else
            {
                if (result)
                {
                    output("true\n");
                }
                else
                {
                    output("false\n");
                }
            }
        }
    }
}
