/*
 * Hands out disposable guards over one static reader-writer lock for SDK tool access: many readers
 * may hold it at once, and a writer holds it alone. Each guard takes the lock when it is
 * constructed and releases it on Dispose, so a using block keeps entry and exit on the same
 * thread, as the lock requires.
 */
using System;
using System.Threading;

namespace UnityEditor.Android
{
    internal static class AndroidSDKToolsLock
    {
        /// <summary>
        /// Built with default settings, this lock forbids recursion, so acquiring it again on a
        /// thread that already holds it throws.
        /// </summary>
        static ReaderWriterLockSlim s_SdkLock = new ReaderWriterLockSlim();

        public static IDisposable AcquireReadLock()
        {
            return new DisposableReadLock(s_SdkLock);
        }

        public static IDisposable AcquireWriteLock()
        {
            return new DisposableWriteLock(s_SdkLock);
        }

        internal sealed class DisposableReadLock : IDisposable
        {
            ReaderWriterLockSlim m_lock;

            public DisposableReadLock(ReaderWriterLockSlim rwlock)
            {
                m_lock = rwlock;
                m_lock.EnterReadLock();
            }

            /// <summary>
            /// Clearing the field makes a second Dispose do nothing instead of exiting the lock
            /// twice.
            /// </summary>
            public void Dispose()
            {
                if (m_lock != null)
                {
                    m_lock.ExitReadLock();
                    m_lock = null;
                }
            }
        }

        internal sealed class DisposableWriteLock : IDisposable
        {
            ReaderWriterLockSlim m_lock;

            public DisposableWriteLock(ReaderWriterLockSlim rwlock)
            {
                m_lock = rwlock;
                m_lock.EnterWriteLock();
            }

            public void Dispose()
            {
                if (m_lock != null)
                {
                    m_lock.ExitWriteLock();
                    m_lock = null;
                }
            }
        }
    }
}
