using System;

namespace RENSALIN
{
    /// <summary>
    /// Abbildung eines Zählererhöhungsschrittes 
    /// gedacht zum Rückgängigmachen eines Zählerschrittes
    /// </summary>
    [Serializable]
    public class CountersUndoStep
    {        
        /// <summary>
        /// This holds the increment of one step, and the collection stores a clone.
        /// </summary>
        public Counters Counters;

        /// <summary>
        /// Zeitpunkt des Zählererhöhungsschrittes
        /// </summary>
        public DateTime Timestamp;

        public ushort CopierNo;

        /// <summary>
        /// Wird für gui-Operationen benutzt - Auswahl des Undo-Steps
        /// </summary>
        [NonSerialized]
        public bool Selected = false;
    }
}
