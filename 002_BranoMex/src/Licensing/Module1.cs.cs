/*
 * Runs a delegate once and caches its result. The run can happen lazily on the first call, start
 * at once through the delegate's BeginInvoke, or be queued on the thread pool. Callers receive the
 * wrapper's GetValue as a plain Func or Action and invoke it to get the value, blocking while the
 * work is still running. IsDone finds the wrapper again through that delegate's Target.
 * DeferredAction repeats the pattern for Action and forwards its generic overloads to
 * DeferredResult. Several enums and a handler delegate follow.
 */
using System;
using System.Threading;

namespace Licensing
{
    internal static class AsyncHelpers
    {
        public class DeferredResult<T0>
        {
            /// <summary>
            /// fAsyncResult is set only in BeginInvoke mode, fMethod is cleared to null once the
            /// method has completed and serves as the done flag, and fValue holds the cached result
            /// returned by later calls.
            /// </summary>
            private IAsyncResult fAsyncResult;
            private Func<T0> fMethod;
            private T0 fValue;

            /// <summary>
            /// aAsync is 0 to run lazily on the first GetValue call, 1 to start at once via
            /// BeginInvoke so the result can be collected later, and 2 to queue the work on the
            /// thread pool without keeping a handle; the pool item fetches the value through
            /// GetValue, so the method still runs once.
            /// </summary>
            internal DeferredResult(Func<T0> aMethod, int aAsync)
            {
                fMethod = aMethod;
                if (aAsync != 0)
                    AsyncStart(aAsync == 2);
            }

            public static Func<T0> Execute(Func<T0> aMethod)
            {
                // The returned delegate is bound to the new instance, so its Target is that
                // instance; IsDone depends on this to recover the wrapper.
                return new DeferredResult<T0>(aMethod, 0).GetValue;
            }

            public static Func<T0> ExecuteAsync(Func<T0> aMethod, bool aWantResult)
            {
                return new DeferredResult<T0>(aMethod, aWantResult ? 1 : 2).GetValue;
            }

            public static bool IsDone(Func<T0> aFuture)
            {
                // Any Func not produced by Execute or ExecuteAsync has a different Target, so the
                // cast yields null and an ArgumentException follows.
                DeferredResult<T0> lResult = aFuture.Target as DeferredResult<T0>;
                if (lResult == null)
                    throw new ArgumentException("aFuture");
                // This is true whenever there is no BeginInvoke handle. So a lazy instance, or one
                // queued on the pool, reports done even before its method has run; only
                // BeginInvoke mode reflects actual completion.
                return lResult.fMethod == null || lResult.fAsyncResult == null || lResult.fAsyncResult.IsCompleted;
            }

            public void AsyncStart(bool aSkipResult)
            {
                if (aSkipResult)
                    ThreadPool.QueueUserWorkItem(ThreadPoolInvoke);
                else
                    fAsyncResult = fMethod.BeginInvoke(null, null);
            }

            private void ThreadPoolInvoke(object dummy)
            {
                GetValue();
            }

            private T0 GetValue()
            {
                // The lock makes the method run once. If a caller and the pool item race, whoever
                // enters first runs it and the other waits, then finds fMethod null and returns
                // the cached fValue.
                lock (this)
                {
                    if (fMethod != null)
                    {
                        if (fAsyncResult != null)
                            fValue = fMethod.EndInvoke(fAsyncResult);
                        else
                            fValue = fMethod();
                        // This is reached only after success. If the method or EndInvoke throws,
                        // fMethod stays set and the exception propagates, so the next call repeats
                        // the same step.
                        fMethod = null;
                    }
                    return fValue;
                }
            }
        }

        public class DeferredAction
        {
            private IAsyncResult fAsyncResult;
            private Action fMethod;

            /// <summary>
            /// The constructor is private, so instances come only from Execute and ExecuteAsync.
            /// aAsync uses the same 0, 1 and 2 modes as DeferredResult.
            /// </summary>
            private DeferredAction(Action aMethod, int aAsync)
            {
                fMethod = aMethod;
                if (aAsync != 0)
                    AsyncStart(aAsync == 2);
            }

            public static Action Execute(Action aMethod)
            {
                return new DeferredAction(aMethod, 0).GetValue;
            }

            public static Action ExecuteAsync(Action aMethod, bool aWantResult)
            {
                return new DeferredAction(aMethod, aWantResult ? 1 : 2).GetValue;
            }

            /// <summary>
            /// These generic overloads only forward to DeferredResult&lt;T&gt;, letting callers
            /// reach both kinds through DeferredAction.
            /// </summary>
            public static bool IsDone<T>(Func<T> aFuture)
            {
                return DeferredResult<T>.IsDone(aFuture);
            }

            public static Func<T> Execute<T>(Func<T> aFuture)
            {
                return DeferredResult<T>.Execute(aFuture);
            }

            public static Func<T> ExecuteAsync<T>(Func<T> aFuture, bool aWantResult)
            {
                return DeferredResult<T>.ExecuteAsync(aFuture, aWantResult);
            }

            public void AsyncStart(bool aSkipResult)
            {
                if (aSkipResult)
                    ThreadPool.QueueUserWorkItem(ThreadPoolInvoke);
                else
                    fAsyncResult = fMethod.BeginInvoke(null, null);
            }

            private void ThreadPoolInvoke(object dummy)
            {
                GetValue();
            }

            /// <summary>
            /// This returns nothing, so a caller invoking the Action just waits for the single run
            /// to finish. The locking and clearing rules match DeferredResult.GetValue.
            /// </summary>
            private void GetValue()
            {
                lock (this)
                {
                    if (fMethod != null)
                    {
                        if (fAsyncResult != null)
                            fMethod.EndInvoke(fAsyncResult);
                        else
                            fMethod();
                        fMethod = null;
                    }
                }
            }
        }
    }
    /// <summary>
    /// The underlying type is short, so members must lie within -32768 to 32767. The values here
    /// climb by one from -32766.
    /// </summary>
    public enum ResultCode : short
    {
        CodeOne = -32766,
        CodeTwo = -32765,
        CodeThree = -32764,
        CreatePersonal = -32763,
        CodeFive = -32762,
    }
    public enum PriorityLevel
    {
        Cancel = 0,
        Trial = 1,
        LicenseServer = 2,
        ImportFromFile = 3,
        SignIn = 4,
        Redownload = 5,
        EmbarcaderoSerial = 6,
    }
    internal enum LicenseType
    {
        Error = 0,
        Full = 1,
        Trial = 2,
    }
    public enum ModeKind
    {
        mkpDotNet = 0,
        mkpOSX = 1,
        mkpDelphi = 2,
        mkpCTee = 3,
        mkpJava = 4,
        mkpAny = 5,
        mkpUnknown = 6,
    }
    public enum PhaseKind
    {
        NotStarted = 0,
        Skipped = 1,
        OK = 2,
        Error = 3,
    }
    internal enum ConfirmResult
    {
        Yes = 0,
        No = 1,
        ReCheck = 2,
    }
    internal delegate void ChangeHandler(LicenseManager aSender, BranoMex.Everwood.Live.LicenseDialogEventArgs ea);
    public enum ChoiceKind
    {
        No = 0,
        Full = 1,
        Trial = 2,
    }
    /// <summary>
    /// Members carry explicit values, so any integer cast to this enum maps through these numbers,
    /// and renumbering would change the meaning of such integers.
    /// </summary>
    internal enum LicenseStatus
    {
        TrialActive = 0,
        TrialExpired = 1,
        FileExpired = 2,
        SubExpired = 3,
        BetaLicenseRequired = 4,
        ReleaseLicenseRequired = 5,
        Missing = 6,
        BetaExpired = 7,
        Licensed = 8,
    }
    internal enum LicenseDialogAction
    {
        Cancel = 0,
        Confirm = 1,
        Retry = 2,
        Download = 3,
        Import = 4,
    }
    public enum TierKind
    {
        TierZero = 0,
        TierOne = 1,
        TierTwo = 2,
    }
    public enum StageKind
    {
        StageZero = 0,
        StageOne = 1,
        StageTwo = 2,
        StageThree = 3,
        StageFour = 4,
        StageFive = 5,
        StageSix = 6,
    }
}
