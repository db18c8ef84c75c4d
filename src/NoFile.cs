/*
 * Static helpers that read and write whole text files under the project's Assets folder;
 * inAssetDir and inName are appended as is, so inAssetDir must end with its own separator.
 */
using UnityEngine;
using System.IO;

public class NoFile : MonoBehaviour {
    public static string LoadTextFile(string inAssetDir, string inName) {
        if (File.Exists("Assets/" + inAssetDir + inName)) {
            using (StreamReader s = File.OpenText("Assets/" + inAssetDir + inName)) {
                return s.ReadToEnd();
            }
        }

        // A missing file yields an empty string instead of throwing.
        return string.Empty;
    }

    public static void SaveTextFile(string inAssetDir, string inName, string inText, bool inIsOverwrite) {
        // An existing file is kept unless overwriting is requested.
        if (File.Exists("Assets/" + inAssetDir + inName) && !inIsOverwrite) {
            return;
        }
        StreamWriter s = File.CreateText("Assets/" + inAssetDir + inName);
        s.Write(inText);
        s.Close();
    }
}
