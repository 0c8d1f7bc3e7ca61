/*
 * Turns the multimedia manager's loudest-speaker reports into a steadier event. The constructor
 * subscribes to MaxVoiceSpeakerNotified, and GetMaxVioceSpeaker tallies non-null speaker IDs in
 * batches of five. The handler raises MaxVoiceUserChanged only when the chosen user differs from
 * the last one raised. Five null reports in a row choose null. ResetMaxVoiceSpeaker clears the
 * last user, so the next non-null choice is raised even if it matches the earlier one.
 */
using System.Collections.Generic;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Passive;

namespace GALREDEX.ClientLinux.Tools
{
    class MaxVioceSpeaker
    {
        public event CbGeneric<string> MaxVoiceUserChanged;

        #region 字段
        /// <summary>
        /// Report counts per speaker. They are cleared only when a single leader is picked, so
        /// after a tie the counts carry into the next batch.
        /// </summary>
        private ObjectManager<string,int> countManager = new ObjectManager<string,int>();
        private IMultimediaManager MultimediaManager;
        string lastMaxVoiceUserID;
        #endregion

        public MaxVioceSpeaker(IMultimediaManager mgr)
        {
            MultimediaManager = mgr;
            MultimediaManager.MaxVoiceSpeakerNotified += new CbGeneric<string, int>(MultimediaManager_MaxVoiceSpeakerNotified);
        }

        void MultimediaManager_MaxVoiceSpeakerNotified(string speakerId, int decibel)
        {
            string userID ;
            bool bChanged = this.GetMaxVioceSpeaker(speakerId, out userID);
            if (bChanged)
            {
                if (userID != lastMaxVoiceUserID)
                {
                    lastMaxVoiceUserID = userID;
                    if (this.MaxVoiceUserChanged != null)
                    {
                        this.MaxVoiceUserChanged(lastMaxVoiceUserID);
                    }
                }
            }
        }
        public void ResetMaxVoiceSpeaker()
        {
            this.lastMaxVoiceUserID = null;
        }

        /// <summary>
        /// maxCount is the highest tally found while scanning, and it is kept across a tie.
        /// speakerCount counts non-null reports toward the batch of five. nullCount counts
        /// consecutive null reports.
        /// </summary>
        int maxCount = 0;
        int speakerCount = 0;
        int nullCount = 0;
        //设置成5次最大
      
        private bool GetMaxVioceSpeaker(string _speakerId, out string userID)
        {
            this.nullCount++;
            userID = null;

            #region
            if (_speakerId == null)
            {
                // Only the fifth consecutive null reports a change. A sixth or later null returns
                // false until a speaker report resets the count.
                if (this.nullCount == 5)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            #endregion

            this.nullCount = 0;
            this.speakerCount++;
            this.countManager.Add(_speakerId, this.countManager.Get(_speakerId) + 1);
            if (this.speakerCount != 5)
            {
                return false;
            }

            this.speakerCount = 0;
            List<string> speakerList = new List<string>();
            // Example: five reports A, A, B, A, B give A=3 and B=2, so maxCount rises to 3 with
            // only A listed and A is returned. A=2, B=2, C=1 is a tie, so the method returns false
            // and the next five reports add to these counts.
            foreach (string key in this.countManager.GetKeyList())
            {
                int count = this.countManager.Get(key);
                if (count == this.maxCount)
                {
                    speakerList.Add(key);
                    continue;

                }
                if (count > this.maxCount)
                {
                    speakerList.Clear();
                    this.maxCount = count;
                    speakerList.Add(key);
                }
            }
            if (speakerList.Count > 1)
            {
                return false;
            }

            this.maxCount = 0;

            this.countManager.Clear();
            // Exactly one leader remains here, and the tally has been emptied so the next batch
            // starts fresh.
            userID = speakerList[0];

            return true;
        }
    }
}
