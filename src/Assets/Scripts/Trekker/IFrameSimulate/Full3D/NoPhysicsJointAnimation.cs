/*
 * Records and plays back keyframed world rotations for a set of control transforms. Keys sit in a
 * list sorted by normalized time mT. AddKey captures the controls' current rotations at mT.
 * FixedUpdate, when not recording, sets the controls by slerping between the two keys around mT.
 * Animations are read from TextAssets into mAnimationFileKeys during Awake, and SaveKeys writes
 * the active list as a flat JSON table of numbered fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoPhysicsJointAnimation : MonoBehaviour
{
    /// <summary>
    /// One keyframe, holding a time and one world rotation for each control, in the order of
    /// mControls.
    /// </summary>
    [System.Serializable]
    public class NoJointAnimationKey
    {
        public float mT;
        public Quaternion[] mRotations;

        public NoJointAnimationKey(int inControllerCount)
        {
            mRotations = new Quaternion[inControllerCount];
        }
    }

    public string mDir = "Animations/";
    public string mName = "Test.txt";

    /// <summary>
    /// Playback position in [0, 1]. It also sets the time of the next key that AddKey captures.
    /// </summary>
    [Range(0,1f)]
    public float mT;
    public bool mIsRecording;

    public Transform[] mControls;
    public TextAsset[] mAnimationFiles;

    /// <summary>
    /// The active key list, kept in ascending mT order.
    /// </summary>
    [SerializeField]
    private List< NoJointAnimationKey> mKeys;

    public List<List<NoJointAnimationKey>> mAnimationFileKeys;

    private void Awake()
    {
        if (!mName.Contains(".txt"))
        {
            mName += ".txt";
        }
        char[] dir = mDir.ToCharArray();
        if (dir[dir.Length - 1] != '/')
        {
            mDir += '/';
        }

        // Null TextAsset entries are skipped, so list indices can differ from mAnimationFiles
        // indices.
        mAnimationFileKeys = new List<List<NoJointAnimationKey>>();
        for (int i = 0; i < mAnimationFiles.Length; i++)
        {
            if (mAnimationFiles[i] != null)
            {
                mAnimationFileKeys.Add(LoadKeys(mAnimationFiles[i]));
            }
        }

        // Starts on the first loaded animation. This does nothing if no file was loaded.
        LoadAnimation(0);
    }

    [ContextMenu("AddKey")]
    public void AddKey()
    {
        if (mKeys == null)
        {
            mKeys = new List<NoJointAnimationKey>();
        }
        NoJointAnimationKey key = new NoJointAnimationKey(mControls.Length);
        key.mT = mT;
        bool added = false;
        if (mKeys.Count == 0)
        {
            mKeys.Add(key);
        }
        else
        {
            for (int i = 0; i < mKeys.Count;i++)
            {
                if (mT == mKeys[i].mT)
                {
                    added = true;
                    key = mKeys[i];
                    break;
                }
                else if (mT < mKeys[i].mT)
                {
                    added = true;
                    mKeys.Insert(i, key);
                    break;
                }
            }
            if (!added)
            {
                mKeys.Add(key);
            }
        }

        // The key is filled after placement, so a reused key gets its rotations replaced in place.
        for (int i = 0; i < mControls.Length; ++i)
        {
            key.mRotations[i] = mControls[i].rotation;
        }
    }

    public void FixedUpdate()
    {
        // While recording, FixedUpdate leaves the controls alone so they can be posed by hand.
        if (mIsRecording || mKeys.Count == 0)
        {
            return;
        }
        
        if (mKeys.Count == 1)
        {
            for (int c = 0; c < mControls.Length; c++)
            {
                mControls[c].rotation = mKeys[0].mRotations[c];
            }
        }
        else if (mT >= mKeys[mKeys.Count - 1].mT)
        {
            for (int c = 0; c < mControls.Length; c++)
            {
                mControls[c].rotation = mKeys[mKeys.Count - 1].mRotations[c];
            }
        }
        else
        {
            // When mT is below the first key's mT, no segment matches and the controls keep their
            // current rotations. For keys at 0.2 and 0.6 with mT = 0.3, the blend factor is
            // (0.3−0.2)/(0.6−0.2) = 0.25.
            for (int i = 0; i < mKeys.Count-1;i++)
            {
                if (mT >= mKeys[i].mT && mT < mKeys[i + 1].mT)
                {
                    for (int c = 0; c < mControls.Length; c++)
                    {
                        mControls[c].rotation = Quaternion.Slerp(mKeys[i].mRotations[c], mKeys[i + 1].mRotations[c], (mT - mKeys[i].mT) / (mKeys[i + 1].mT - mKeys[i].mT));
                    }
                    break;
                }
            }
        }
    }

    public void LoadAnimation(int inIndex)
    {
        if (inIndex >= mAnimationFileKeys.Count)
        {
            return;
        }
        mIsRecording = false;
        mT = 0;

        // The loaded list itself becomes mKeys, so AddKey afterwards edits that animation's stored
        // keys.
        mKeys = mAnimationFileKeys[inIndex];
    }

    /// <summary>
    /// Expects a table with keysCount and controllerCount, followed by fields named Key{k}mT and
    /// Key{k}Rotation{i}w, x, y and z.
    /// </summary>
    public List<NoJointAnimationKey> LoadKeys(TextAsset inAnimationFile)
    {
        List<NoJointAnimationKey> loadedKeys = new List<NoJointAnimationKey>();
        NoJointAnimationKey key;

        string fileText = inAnimationFile.text;

        Hashtable data = NoFileJSON.JSONDecode(fileText) as Hashtable;
        int keyCount = int.Parse(data["keysCount"].ToString());
        int controllerCount = int.Parse(data["controllerCount"].ToString());

        string keyValue = string.Empty;

        if (mKeys == null)
        {
            mKeys = new List<NoJointAnimationKey>();
        }

        for (int k = 0; k < keyCount; k++)
        {
            keyValue = "Key" + k.ToString();
            key = new NoJointAnimationKey(controllerCount);
            key.mT = float.Parse(data[keyValue + "mT"].ToString());
            for (int i = 0; i < key.mRotations.Length; i++)
            {
                keyValue = "Key" + k.ToString() + "Rotation" + i.ToString();
                key.mRotations[i].w = float.Parse(data[keyValue + "w"].ToString());
                key.mRotations[i].x = float.Parse(data[keyValue + "x"].ToString());
                key.mRotations[i].y = float.Parse(data[keyValue + "y"].ToString());
                key.mRotations[i].z = float.Parse(data[keyValue + "z"].ToString());
            }
            loadedKeys.Add(key);
        }

        return loadedKeys;
    }

    [ContextMenu("Save")]
    public void SaveKeys()
    {
        string keyValue = string.Empty;

        Hashtable data = new Hashtable();
        data.Add("keysCount", mKeys.Count);
        data.Add("controllerCount", mControls.Length);

        for (int k = 0; k < mKeys.Count; k++)
        {
            keyValue = "Key" + k.ToString();
            data.Add(keyValue + "mT", mKeys[k].mT);
            for (int i = 0; i < mKeys[k].mRotations.Length; i++)
            {
                keyValue = "Key" + k.ToString() + "Rotation" + i.ToString();
                data.Add(keyValue + "w", mKeys[k].mRotations[i].w);
                data.Add(keyValue + "x", mKeys[k].mRotations[i].x);
                data.Add(keyValue + "y", mKeys[k].mRotations[i].y);
                data.Add(keyValue + "z", mKeys[k].mRotations[i].z);
            }
        }

        string json = NoFileJSON.JSONEncode(data);
        NoFile.SaveTextFile(mDir, mName, json, true);        
    }

}
