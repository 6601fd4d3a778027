/*
 * Holds per-number counter records and a cache of them looked up by their No field. KST_Data
 * compares and copies single records. KST_Cache keeps them in a list where SetKST replaces the
 * entry with the same No, the indexer finds one by No, and GetGroup filters by group.
 */
using System;
using System.Collections.Generic;

namespace RENSALIN
{
    public class KST_Data
    {
        public ushort   No;
        public uint     TotalCounter;
        public uint     PeriodCounter;
        public bool     AllowPIN;
        public bool     AllowCard;
        public uint     PIN_Hash;
        public ushort   Group;
        public ushort   Limit;


        /// <summary>
        /// Only No and the two counters are compared. PIN, card, group and limit settings are
        /// ignored.
        /// </summary>
        public bool CompareCounters(KST_Data KST)
        {
            if (No == KST.No &&
                TotalCounter == KST.TotalCounter &&
                PeriodCounter == KST.PeriodCounter)
                return true;

            return false;
        }

        /// <summary>
        /// Every field is a value type, so the copy is fully independent of the original.
        /// </summary>
        public KST_Data Clone()
        {
            return this.MemberwiseClone() as KST_Data;
        }
    }

    public class KST_Cache
    {
        public bool                 KST_Enabled;
        public ushort               KST_No;
        public List<KST_Data>       Items = new List<KST_Data>();

        /// <summary>
        /// Returns the first record with that number, or null when none matches.
        /// </summary>
        public KST_Data this[ushort No]
        {
            get
            {
                foreach (KST_Data KST in Items)
                    if (KST.No == No)
                        return KST;

                return null;
            }
        }

        /// <summary>
        /// A record with the same No is removed and the new one is appended. Replacing a record
        /// therefore moves it to the end of Items, and numbers stay unique as long as all adds go
        /// through this method.
        /// </summary>
        public void SetKST(KST_Data kst)
        {
            if (Items.Exists(x => x.No == kst.No))
                Items.Remove(this[kst.No]);

            Items.Add(kst);
        }

        public List<KST_Data> GetGroup(ushort group)
        {
            List<KST_Data> result = new List<KST_Data>();

            // The result is a new list holding the same KST_Data objects, so changes to them show
            // in the cache.
            foreach (KST_Data data in Items)
                if (data.Group == group)
                    result.Add(data);

            return result;
        }

        public int Compare(KST_Cache KstCache)
        {
            KST_Cache KstSender     = this;
            KST_Cache KstCompare    = KstCache;

            if (KstSender.Items.Count < KstCache.Items.Count)
            {
                KstCompare  = this;
                KstSender   = KstCache;
            }

            for(int i = 0; i < KstSender.Items.Count; i++)
            {
                KST_Data tmp_sender     = KstSender.Items[i];
                KST_Data tmp_compare    = KstCompare[tmp_sender.No];
            }

        
            return 0;
        }

        /// <summary>
        /// A shallow copy: the clone shares the same Items list and record objects, so SetKST on
        /// either cache changes both.
        /// </summary>
        public KST_Cache Clone()
        {
            return this.MemberwiseClone() as KST_Cache;
        }
        
        public KST_Cache()
        {
        }

        public KST_Cache(string FileName)
        {
            LoadFromFile(FileName);
        }

        public void LoadFromFile(string FileName)
        {
        }
    }
}
