/*
 * Holds a check-out lock on one repository entry: the constructor takes the lock as soon as it is
 * given a non-null entry, and ReleaseLock gives it back.
 */
namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    using LFSO110Lib;

    internal class Lfso90EntryLock : EntryLock
    {
        private ILFEntry entry;

        public Lfso90EntryLock(ILFEntry entry, EntryProperties properties)
            : base(properties)
        {
            this.entry = entry;
            if (entry != null)
            {
                entry.LockObject(Lock_Type.Lock_CheckOut);
            }
        }

        public ILFEntry Entry
        {
            get { return entry; }
            set { entry = value; }
        }

        /// <summary>
        /// Errors from unlocking are swallowed, and success is judged by asking the entry whether
        /// it is still locked. With no entry held it reports false.
        /// </summary>
        protected override bool ReleaseLock()
        {
            if (Entry != null)
            {
                try
                {
                    Entry.UnlockObject();
                }
                catch
                {
                }
                return !Entry.IsLocked;
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                entry = null;
            }

            base.Dispose(disposing);
        }
    }
}
