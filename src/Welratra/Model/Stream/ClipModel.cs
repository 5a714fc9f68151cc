/*
 * Keeps a playlist of clips for each branch ID, with a current index, a flag for whether more
 * clips may be requested, and an optional next-branch link. RegisterClips stamps incoming clips
 * with their branch and skips ones whose id is already stored. It expands each new clip's preroll
 * and postroll remarks into cloned clips placed before and after it, then appends them all. The
 * current-branch methods read the branch ID from the session manager's current tunable on every
 * call, so they follow whichever branch is tuned at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Welratra.Model.Stream
{
    public class ClipModel
    {
        public class ClipCollectionHolder
        {
            public List<Clip> clips = new List<Clip>();
            public bool canRequestClips = true;
            /// <summary>
            /// Starts at 0; CurrentClip returns null rather than throwing when this is outside the
            /// list.
            /// </summary>
            public int index;
            public string nextBranchID;

            public Clip CurrentClip
            {
                get
                {
                    if (clips.Count == 0 || index < 0 || index >= clips.Count)
                        return null;

                    return clips[index];
                }
            }
        }

        private IDictionary<string, ClipCollectionHolder> branches;

        public ClipModel()
        {
            branches = new Dictionary<string, ClipCollectionHolder>();
        }

        public void SetClipBoosted(string id, bool isBoosted)
        {
            foreach (var branch in branches)
            {
                foreach (var clip in branch.Value.clips)
                {
                    if (clip.id == id)
                    {
                        clip.isBoosted = isBoosted;
                    }
                }
            }
        }

        public List<Clip> RegisterClips(Clip[] clips, string branch)
        {
            // The branch is written into the caller's array before the duplicate check, so clips
            // that are later skipped are stamped too.
            for (int i = 0; i < clips.Length; i++)
            {
                clips[i].branchID = branch;
            }

            if (!branches.ContainsKey(branch))
            {
                branches[branch] = new ClipCollectionHolder();
            }

            var newClips = new List<Clip>();
            foreach (var clip in clips)
            {
                // Only clips already stored are checked, so two clips sharing an id within the
                // same call are both kept.
                if (!branches[branch].clips.Exists((c) => c.id == clip.id))
                {
                    newClips.Add(clip);
                }
            }

            var modifiedList = new List<Clip>();
            foreach (var clip in newClips)
            {
                if (clip.remarks != null)
                {
                    // One counter serves both preroll and postroll clones so their ids never
                    // repeat within a clip: for id "abc" with two prerolls and one postroll, the
                    // clones get "-abc0", "-abc1" and "-abc2".
                    int remarkIndex = 0;
                    foreach (var remark in clip.remarks)
                    {
                        if (remark.displayMethod == DisplayMethod.preroll)
                        {
                            var newClip = (Clip)clip.Clone();
                            newClip.id = $"-{clip.id}{remarkIndex.ToString()}";
                            newClip.clip = remark.assetURL;
                            remarkIndex++;
                            modifiedList.Add(newClip);
                        }
                    }
                    modifiedList.Add(clip);
                    foreach (var remark in clip.remarks)
                    {
                        if (remark.displayMethod == DisplayMethod.postroll)
                        {
                            var newClip = (Clip)clip.Clone();
                            newClip.id = $"-{clip.id}{remarkIndex.ToString()}";
                            remarkIndex++;
                            modifiedList.Add(newClip);
                            // Clip is a class, since the foreach loops assign its fields, so
                            // setting the URL after adding still changes the listed clone.
                            newClip.clip = remark.assetURL;
                        }
                    }
                }
                else
                {
                    modifiedList.Add(clip);
                }
            }

            branches[branch].clips.AddRange(modifiedList);

            // Returns only what this call appended, clones included, not the whole playlist.
            return modifiedList;
        }

        /// <summary>
        /// Gives a copy, so changing the array does not change the stored list; a null or unknown
        /// branch yields an empty array.
        /// </summary>
        public Clip[] ClipsForBranch(string branch)
        {
            if (branch != null && branches.ContainsKey(branch))
            {
                return branches[branch].clips.ToArray();
            }

            return new Clip[] { };
        }

        public bool HasClipsForBranch(string branch)
        {
            if (string.IsNullOrEmpty(branch))
            {
                return false;
            }

            return branches == null ? false : branches.ContainsKey(branch);
        }

        public void SetPlaylistIndexForBranch(int index, string branchID)
        {
            // Unlike the current-branch setter, this throws KeyNotFoundException for a branch that
            // was never registered.
            branches[branchID].index = index;
        }

        public void SetPlaylistIndexForCurrentBranch(int index)
        {
            // With no current tunable the branch ID is null, HasClipsForBranch returns false, and
            // nothing is changed.
            if (HasClipsForBranch(Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable?.branchId))
            {
                branches[Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable?.branchId].index = index;
            }
        }

        public int GetPlaylistIndexForCurrentBranch()
        {
            // Returns 0 when the branch is unknown, which looks the same as a real index of 0.
            if (!HasClipsForBranch(Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable?.branchId))
            {
                return 0;
            }

            return branches[Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable?.branchId].index;
        }

        public Clip GetCurrentClip()
        {
            string branchID = Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable?.branchId;
            // Returns null both when the branch is unknown and when its index is out of range.
            if (!HasClipsForBranch(branchID))
            {
                return null;
            }

            return branches[branchID].CurrentClip;
        }

        public void RemoveBranch(string branchID)
        {
            branches.Remove(branchID);
        }

        public void SetCanRequestClip(string branchID, bool canRequest)
        {
            // Unknown branches are ignored, so the flag can only be cleared after RegisterClips
            // has created the branch.
            if (branches.ContainsKey(branchID))
            {
                branches[branchID].canRequestClips = canRequest;
            }
        }

        public bool CanRequestClip(string branchID)
        {
            // An unregistered branch counts as requestable, so the first request for a branch is
            // never blocked.
            return branches == null || !branches.ContainsKey(branchID) || branches[branchID].canRequestClips;
        }

        public void SetNextBranch(string branchID, string nextBranchID)
        {
            if (branches.ContainsKey(branchID))
            {
                branches[branchID].nextBranchID = nextBranchID;
            }
        }

        /// <summary>
        /// Returns null both for an unknown branch and for one with no next branch set.
        /// </summary>
        public string GetNextBranch(string branchID)
        {
            if (branches.ContainsKey(branchID))
            {
                return branches[branchID].nextBranchID;
            }
            return null;
        }

        /// <summary>
        /// Writes the branch name and then one clip title per line, at error level.
        /// </summary>
        private void LogBranch(string branch, Clip[] clips)
        {
            string log = branch + "\n";
            foreach (Clip clip in clips)
            {
                log += "\n" + clip.title;
            }

            Debug.LogError(log);
        }

        /// <summary>
        /// Writes each branch key with its clip count, then that branch's clip titles, as one log
        /// entry.
        /// </summary>
        public void LogAllBranches()
        {
            string log = "LogAllBranches\n";
            foreach (KeyValuePair<string, ClipCollectionHolder> branch in branches)
            {
                log += "\n" + branch.Key + " / value: " + branch.Value.clips.Count;
                foreach (Clip clip in branch.Value.clips)
                {
                    log += "\n" + clip.title;
                }
            }

            Debug.Log(log);
        }
    }
}
