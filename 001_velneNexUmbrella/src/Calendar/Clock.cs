/*
 * Provides a static clock that resolves an IClock from the service locator on every read and falls
 * back to the system clock when none is registered or the lookup fails. SystemClock forwards to
 * DateTime. FixedClock captures the local time once, when it is constructed. Register puts a
 * FixedClock into the Unity container obtained from the locator as a container-controlled single
 * instance.
 */
extern alias CommonServiceLocator;
using System;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using velneNex.Umbrella.Calendar;

namespace velneNex.Umbrella.Calendar
{
    public static class Clock
    {
        private static IClock Inner
        {
            get
            {
                // Resolving on every access rather than caching means a clock registered later
                // takes effect. A null result or an ActivationException falls back to
                // SystemClock.Instance.
                try { return ServiceLocator.Current.GetInstance<IClock>() ?? SystemClock.Instance; }
                catch (CommonServiceLocator::Microsoft.Practices.ServiceLocation.ActivationException) { return SystemClock.Instance; }
            }
        }

        #region DateTime Properties (Local)

        public static DateTime Now
        {
            get { return Inner.Now; }
        }

        public static DateTime UtcNow
        {
            get { return Inner.UtcNow; }
        }

        public static DateTime Today
        {
            get { return Inner.Today; }
        }

        #endregion
    }

    public sealed class SystemClock : IClock
    {
        public static readonly IClock Instance = new SystemClock();

        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        public DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }

        public DateTime Today
        {
            get { return DateTime.Today; }
        }
    }

    public class FixedClock : IClock
    {
        #region Registration

        public static void Register()
        {
            ServiceLocator.Current.GetInstance<IUnityContainer>().RegisterInstance<IClock>(new FixedClock(), new ContainerControlledLifetimeManager());
        }

        #endregion

        public FixedClock()
        {
            Now = DateTime.Now;
        }

        public DateTime Now { get; private set; }

        public DateTime UtcNow
        {
            // Now comes from DateTime.Now, so ToUniversalTime treats it as local time, and it
            // returns the same instant on every call.
            get { return Now.ToUniversalTime(); }
        }

        public DateTime Today
        {
            // Strips the time of day from the captured instant, so it never advances past
            // midnight.
            get { return Now.Date; }
        }
    }
}
