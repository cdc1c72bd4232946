/*
 * Loads and validates the product license once, then rechecks it daily and reports failures
 * through an event. GetInstance reads the license file beside the executing assembly, picks the
 * entry for this product, validates it and caches the checker. CheckConnectionFeature and the
 * timer read that cached entry, so GetInstance must succeed before they are used. StartTimer
 * revalidates each day, tracks a grace period in _failedReason and _remainingDays, and raises
 * OnGracePeriodExpire with either a countdown or an order to terminate at once.
 */
using Obnevio.LfLicense;
using static Obnevio.ImportAgent.Library.Resources;
using System;
using System.Reflection;
using System.Timers;

namespace Obnevio.ImportAgent.Library
{
	public class LicenseChecker
	{
		private const int IMPORTAGENT_PRODUCT_ID = 25;
		private static LicenseChecker _license = null;
		private Application _licenseApp;
		private ApplicationLicense _xmlLicense;
		private bool _isDemo = false;

		//Timer
		private Timer _timer;
		/// <summary>
		/// Set to 7 on a valid check or on the first failure of a run, then lowered by one per
		/// further failed check with no floor, so it can go below zero.
		/// </summary>
		private int _remainingDays;
		/// <summary>
		/// Empty means no failure is pending; otherwise it holds the code that opened the current
		/// grace period, not the latest one.
		/// </summary>
		private string _failedReason;

		public event GracePeriodHandler OnGracePeriodExpire;

		public static LicenseChecker GetInstance()
		{
			// The cache is set only after every check passes, so a call that throws leaves it
			// empty and the next call reads the file again.
			if (_license == null)
			{
				LicenseChecker license = new LicenseChecker();
				ApplicationLicense xmlLicense = LfLicenseReader.ReadApplicationLicense(LongPath.Combine(LongPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "lf.licx"));
				Application licenseApp = null;
				foreach (Application app in xmlLicense.Applications)
				{
					if (app.ProductID == IMPORTAGENT_PRODUCT_ID)
					{
						licenseApp = app;
						break;
					}
				}

				if (licenseApp == null)
				{
					throw new Exception(Resource.ERRLicenseNoProduct);
				}
				ValidationErrorCode code = xmlLicense.Validate(licenseApp);
				if (code != ValidationErrorCode.Valid)
				{
					throw new Exception(code.ToString());
				}
				// Throws only when neither the Major nor the Minor check accepts version 11.0.
				if ((false == licenseApp.IsMatchingVersion(11, 0, VersionCheckType.Major))
					&& (false == licenseApp.IsMatchingVersion(11, 0, VersionCheckType.Minor)))
				{
					throw new Exception(Resource.BadLicenseFileVersion);
				}
				if (licenseApp.Features.Contains("Demo"))
				{
					license._isDemo = true;
				}
				license._xmlLicense = xmlLicense;
				license._licenseApp = licenseApp;
				_license = license;
			}
			return _license;
		}

		/// <summary>
		/// White list of validation error codes that the agent will try again.
		/// </summary>
		public static bool ShouldRetry(string code)
		{
			// Compared as text, so it matches the message GetInstance throws for a failed
			// validation; any other text gives false.
			if ((code == ValidationErrorCode.BadConnectionFeature.ToString())
				|| (code == ValidationErrorCode.InvalidBindings.ToString())
				|| (code == ValidationErrorCode.LicenseExpired.ToString())
				|| (code == ValidationErrorCode.Server.ToString())
				|| (code == ValidationErrorCode.ConflictedLicense.ToString()))
			{
				return true;
			}
			return false;
		}

		public bool IsDemo
		{
			get { return _isDemo; }
		}

		public Application LicenseApp
		{
			get { return _licenseApp; }
		}

		public ApplicationLicense XmlLicense
		{
			get { return _xmlLicense; }
		}

		public void CheckConnectionFeature(string strServerSerial)
		{
			foreach (string connection in this.LicenseApp.Connections)
			{
				if (String.Compare(connection, strServerSerial, true) == 0)
				{
					return;
				}
			}
			throw new Exception(ResMan.GetString("BadConnectionFeature"));
		}

		public void StartTimer()
		{
			// 86,400,000 ms is 24 hours, so the first recheck comes a day after the call; Elapsed
			// fires on a thread-pool thread.
			this._timer = new Timer(86400000);
			this._timer.AutoReset = true;
			this._timer.Elapsed += TimerElapsed;
			this._timer.Start();
		}

		private void TimerElapsed(Object sender, ElapsedEventArgs e)
		{
			try
			{
				ValidationErrorCode code = this._xmlLicense.Validate(this._licenseApp);
				if (code == ValidationErrorCode.Valid)
				{
					this._failedReason = null;
					this._remainingDays = 7;
				}
				else if ((code == ValidationErrorCode.UnableToActivate)
					|| (code == ValidationErrorCode.LicenseExpired)
					|| (code == ValidationErrorCode.ConflictedLicense)
					|| (code == ValidationErrorCode.InvalidBindings)
					|| (code == ValidationErrorCode.BadConnectionFeature))
				{
					// Example: the first failure reports 7 days, the next failing checks report 6,
					// 5 and so on, until a valid check clears the reason.
					if (string.IsNullOrEmpty(this._failedReason))
					{
						this._failedReason = code.ToString();
						this._remainingDays = 7;
					}
					else
					{
						this._remainingDays--;
					}

					if (OnGracePeriodExpire != null)
					{
						GracePeriodEventArgs e1 = new GracePeriodEventArgs
						{
							FailedReason = code.ToString(),
							RemainingDays = this._remainingDays,
							TerminateImmediately = false
						};
						this.OnGracePeriodExpire(sender, e1);
					}
				}
				else
				{
					if (OnGracePeriodExpire != null)
					{
						GracePeriodEventArgs e1 = new GracePeriodEventArgs
						{
							FailedReason = code.ToString(),
							RemainingDays = 0,
							TerminateImmediately = true
						};
						this.OnGracePeriodExpire(sender, e1);
					}
				}
			}
			catch (Exception ex)
			{
				if (OnGracePeriodExpire != null)
				{
					GracePeriodEventArgs e1 = new GracePeriodEventArgs
					{
						FailedReason = ex.Message,
						RemainingDays = 0,
						TerminateImmediately = true
					};
					this.OnGracePeriodExpire(sender, e1);
				}
			}
		}
	}
}
