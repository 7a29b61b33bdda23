/*
 * Snapshot of a user's licenses (app, content, individual, rehearsal mix, cloud, streaming),
 * filled from SubscriptionResultDTO by FromResultDTO. Every access check compares stored IDs and
 * dates with DateTime.UtcNow on each read. A license counts only when its ID or Has flag is set
 * and its date is later than now; a set ID with an earlier date counts as expired. The overall
 * state is Active when app and content are both active or an individual subscription is, and
 * RequiredSubscription names what to offer otherwise. Equality and hashing use a value tuple over
 * a subset of the fields.
 */
using System;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Domain
{
    /// <summary>
    /// As a struct, the default value has every ID zero and every date DateTime.MinValue, so all
    /// Has* and Can* checks are false and the state resolves to None.
    /// </summary>
    public struct ChartBuilderAppSubscriptionState : IEquatable<ChartBuilderAppSubscriptionState>
    {
        public int ChartBuilderLicenseID { get; set; }
        public DateTime ChartBuilderDateExpiration { get; set; }
        public int ChartBuilderIndividualSubscriptionID { get; set; }
        public DateTime ChartBuilderIndividualDateInactive { get; set; }
        public int DralalioSubscriptionID { get; set; }
        public bool IsDralalioChartPro { get; set; }
        public DateTime DralalioDateInactive { get; set; }
        public SubscriptionSource ChartBuilderSubscriptionType { get; set; }
        public SubscriptionSource DralalioSubscriptionType { get; set; }
        public SubscriptionSource ChartBuilderIndividualSubscriptionType { get; set; }
        public int RehearsalMixLicenseID { get; set; }
        public DateTime RehearsalMixDateExpiration { get; set; }
        public bool HasCloud { get; set; }
        public CloudType CloudType { get; set; }
        public DateTime CloudDateExpiration { get; set; }
        public bool HasChurchStreamingLicense { get; set; }
        public DateTime ChurchStreamLicenseExpiration { get; set; }
        public ChartBuilderSubscriptionType RequiredSubscription => ResolveRequiredSubscription();
        public bool IsActive => State == SubscriptionState.Active;
        public bool IsExpired => State == SubscriptionState.Expired;
        /// <summary>
        /// Content, app and rehearsal-mix access each accept their own license or an active
        /// individual subscription, which covers all three.
        /// </summary>
        public bool HasContentAccess => HasActiveDralalioSubscription || HasActiveIndividualSubscription;
        public bool HasAppAccess => HasActiveChartBuilderSubscription || HasActiveIndividualSubscription;
        public bool HasRmixAccess => HasActiveRmixSubscription || HasActiveIndividualSubscription;
        /// <summary>
        /// Each check needs a nonzero ID and a date strictly after UtcNow; values are recomputed on
        /// every access, so an unchanged instance can turn inactive as time passes.
        /// </summary>
        public bool HasActiveDralalioSubscription => DralalioSubscriptionID != 0 && DralalioDateInactive > DateTime.UtcNow;
        public bool HasActiveChartBuilderSubscription => ChartBuilderLicenseID != 0 && ChartBuilderDateExpiration > DateTime.UtcNow;
        public bool HasActiveIndividualSubscription => ChartBuilderIndividualSubscriptionID != 0 && ChartBuilderIndividualDateInactive > DateTime.UtcNow;
        public bool HasActiveRmixSubscription => RehearsalMixLicenseID != 0 && RehearsalMixDateExpiration > DateTime.UtcNow;
        public bool HasActiveCloudSubscription => HasCloud && CloudDateExpiration > DateTime.UtcNow;
        public bool HasActiveChurchStreamingLicenseSubscription => HasChurchStreamingLicense && ChurchStreamLicenseExpiration > DateTime.UtcNow;
        /// <summary>
        /// Relies on CloudType's declaration order: CloudProPlus and any later member qualify. Unlike
        /// CanViewCloudPdfs, this does not require an active cloud or app subscription.
        /// </summary>
        public bool CanSaveNamedArrangements => CloudType >= CloudType.CloudProPlus;
        public bool CanViewCloudPdfs => HasActiveChartBuilderSubscription && HasActiveCloudSubscription && CloudType >= CloudType.CloudProPlus;
        /// <summary>
        /// Same test as the Active state: app and content together, or individual.
        /// </summary>
        public bool CanViewCatalogPdfs => HasActiveSubscription();
        private SubscriptionState State => ResolveSubscriptionState();
        public bool RehearsalMixIsActive => RehearsalMixState == SubscriptionState.Active;
        private SubscriptionState RehearsalMixState => ResolveRmixSubscriptionState();

        /// <summary>
        /// A null DTO gives the default struct with nothing active. The integer source types go
        /// through ParseSubscriptionType, so unknown numbers become Unknown, and CloudType is
        /// copied as is.
        /// </summary>
        public static ChartBuilderAppSubscriptionState FromResultDTO(SubscriptionResultDTO resultDTO)
        {
            if (resultDTO == null)
            {
                return new ChartBuilderAppSubscriptionState();
            }

            return new ChartBuilderAppSubscriptionState
            {
                ChartBuilderLicenseID = resultDTO.ChartBuilderLicenseID,
                ChartBuilderDateExpiration = resultDTO.ChartBuilderDateExpiration,
                ChartBuilderIndividualSubscriptionID = resultDTO.ChartBuilderIndividualSubscriptionID,
                ChartBuilderIndividualDateInactive = resultDTO.ChartBuilderIndividualDateInactive,
                ChartBuilderIndividualSubscriptionType = ParseSubscriptionType(resultDTO.ChartBuilderIndividualSubscriptionType),
                ChartBuilderSubscriptionType = ParseSubscriptionType(resultDTO.ChartBuilderLicenseSubscriptionType),
                DralalioSubscriptionID = resultDTO.DralalioSubscriptionID,
                DralalioDateInactive = resultDTO.DralalioDateInactive,
                DralalioSubscriptionType = ParseSubscriptionType(resultDTO.DralalioSubscriptionType),
                RehearsalMixLicenseID = resultDTO.RehearsalMixLicenseID,
                RehearsalMixDateExpiration = resultDTO.RehearsalMixDateExpiration,
                HasCloud = resultDTO.HasCloud,
                IsDralalioChartPro = resultDTO.IsDralalioChartPro,
                CloudDateExpiration = resultDTO.CloudDateExpiration,
                HasChurchStreamingLicense = resultDTO.HasChurchStreamingLicense,
                ChurchStreamLicenseExpiration = resultDTO.ChurchStreamLicenseExpiration,
                CloudType = resultDTO.CloudType
            };
        }

        public override string ToString()
        {
            return $"Dralalio Sub ID[{DralalioSubscriptionID}] Inactive[{DralalioDateInactive}] IsChartPro[]" +
                   $"ChartBuilder License ID[{ChartBuilderLicenseID}] Expires[{ChartBuilderDateExpiration}] " +
                   $"Indi License ID[{ChartBuilderIndividualSubscriptionID}] Expires[{ChartBuilderIndividualDateInactive}] " +
                   $"Rmix License ID[{RehearsalMixLicenseID}] Expires[{RehearsalMixDateExpiration}] ";
        }

        /// <summary>
        /// A boxed value of this struct goes to the typed Equals; any other type, or null, is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ChartBuilderAppSubscriptionState)
            {
                var state = (ChartBuilderAppSubscriptionState)obj;
                return Equals(state);
            }

            return false;
        }

        // Resolves to true only when the subscription can be provided by the requested.
        public bool HasActiveSubscription(ChartBuilderSubscriptionType subscription)
        {
            bool hasActive = false;
            // DralalioContent and ChartPro are exclusive: one active content subscription
            // matches only the case chosen by IsDralalioChartPro. No case here lets an
            // individual subscription stand in for another type, and unlisted values such as None
            // return false.
            switch (subscription)
            {
                case Enum.ChartBuilderSubscriptionType.ChartBuilderApp:
                {
                    hasActive = HasActiveChartBuilderSubscription;
                    break;
                }

                case Enum.ChartBuilderSubscriptionType.DralalioContent:
                {
                    hasActive = HasActiveDralalioSubscription && IsDralalioChartPro == false;
                    break;
                }

                case Enum.ChartBuilderSubscriptionType.ChartPro:
                {
                    hasActive = HasActiveDralalioSubscription && IsDralalioChartPro;
                    break;
                }

                case Enum.ChartBuilderSubscriptionType.Individual:
                {
                    hasActive = HasActiveIndividualSubscription;
                    break;
                }

                case Enum.ChartBuilderSubscriptionType.RehearsalMix:
                {
                    hasActive = HasActiveRmixSubscription;
                    break;
                }

                case Enum.ChartBuilderSubscriptionType.Cloud:
                {
                    hasActive = HasActiveCloudSubscription;
                    break;
                }

                case Enum.ChartBuilderSubscriptionType.ChurchStreamingLicense:
                {
                    hasActive = HasActiveChurchStreamingLicenseSubscription;
                    break;
                }
            }

            return hasActive;
        }

        // Resolves to the source for the subscription given the active state
        public SubscriptionSource ResolveSubscriptionSource(ChartBuilderSubscriptionType subscription, SubscriptionSource defaultSource)
        {
            // Only app, content or ChartPro, and individual have a stored source. For rehearsal
            // mix, cloud or streaming, or any subscription that is not active, defaultSource comes
            // back unchanged; for example, an active Cloud subscription returns defaultSource.
            SubscriptionSource licenseSourceType = defaultSource;
            if (HasActiveSubscription(subscription))
            {
                if (subscription == Enum.ChartBuilderSubscriptionType.ChartBuilderApp)
                {
                    licenseSourceType = ChartBuilderSubscriptionType;
                }
                else if (subscription == Enum.ChartBuilderSubscriptionType.DralalioContent || subscription == Enum.ChartBuilderSubscriptionType.ChartPro)
                {
                    licenseSourceType = DralalioSubscriptionType;
                }
                else if (subscription == Enum.ChartBuilderSubscriptionType.Individual)
                {
                    licenseSourceType = ChartBuilderIndividualSubscriptionType;
                }
            }

            return licenseSourceType;
        }

        /// <summary>
        /// Hashes the same eleven fields that Equals compares, so equal values hash alike; the
        /// source types, cloud expiration and streaming fields take part in neither.
        /// </summary>
        public override int GetHashCode()
        {
            return (ChartBuilderLicenseID,
                ChartBuilderIndividualSubscriptionID,
                DralalioSubscriptionID,
                ChartBuilderDateExpiration,
                ChartBuilderIndividualDateInactive,
                DralalioDateInactive,
                RehearsalMixLicenseID,
                RehearsalMixDateExpiration,
                IsDralalioChartPro,
                HasCloud,
                CloudType)
               .GetHashCode();
        }

        /// <summary>
        /// Compares the tuples field by field; DateTime equality compares ticks, so Kind is
        /// ignored.
        /// </summary>
        public bool Equals(ChartBuilderAppSubscriptionState other)
        {
            return (ChartBuilderLicenseID,
                ChartBuilderIndividualSubscriptionID,
                DralalioSubscriptionID,
                ChartBuilderDateExpiration,
                ChartBuilderIndividualDateInactive,
                DralalioDateInactive,
                RehearsalMixLicenseID,
                RehearsalMixDateExpiration,
                IsDralalioChartPro,
                HasCloud,
                CloudType)
               .Equals((
                   other.ChartBuilderLicenseID,
                   other.ChartBuilderIndividualSubscriptionID,
                   other.DralalioSubscriptionID,
                   other.ChartBuilderDateExpiration,
                   other.ChartBuilderIndividualDateInactive,
                   other.DralalioDateInactive,
                   other.RehearsalMixLicenseID,
                   other.RehearsalMixDateExpiration,
                   other.IsDralalioChartPro,
                   other.HasCloud,
                   other.CloudType));
        }

        /// <summary>
        /// Casts only numbers that name a SubscriptionSource member; a value outside the enum
        /// yields Unknown.
        /// </summary>
        private static SubscriptionSource ParseSubscriptionType(int subscriptionType)
        {
            SubscriptionSource source = SubscriptionSource.Unknown;
            if (System.Enum.IsDefined(typeof(SubscriptionSource), subscriptionType))
            {
                source = (SubscriptionSource)subscriptionType;
            }

            return source;
        }

        /// <summary>
        /// None while Active. Otherwise ChartPro, unless content is active and the app license is
        /// not, in which case ChartBuilderApp is returned. Example: expired app with active non-Pro
        /// content gives ChartBuilderApp; no licenses at all gives ChartPro.
        /// </summary>
        private ChartBuilderSubscriptionType ResolveRequiredSubscription()
        {
            ChartBuilderSubscriptionType requiredSubscription = Enum.ChartBuilderSubscriptionType.None;

            if(IsActive == false )
            {
                requiredSubscription = Enum.ChartBuilderSubscriptionType.ChartPro;

                if(HasActiveDralalioSubscription && HasActiveChartBuilderSubscription == false)
                {
                    requiredSubscription = Enum.ChartBuilderSubscriptionType.ChartBuilderApp;
                }
            }

            return requiredSubscription;
        }

        /// <summary>
        /// Active takes precedence, so a live individual subscription with an expired app license
        /// is Active. Expired needs at least one app, content or individual ID with a past date; a
        /// user with only an active app license and no content ID gets None.
        /// </summary>
        private SubscriptionState ResolveSubscriptionState()
        {
            SubscriptionState subscriptionState = SubscriptionState.None;

            if(HasActiveSubscription())
            {
                subscriptionState = SubscriptionState.Active;
            }
            else if(HasExpiredSubscription())
            {
                subscriptionState = SubscriptionState.Expired;
            }

            return subscriptionState;
        }

        /// <summary>
        /// Mirrors the overall state for rehearsal mix: an individual subscription counts as
        /// active, but only the rehearsal-mix license can make it Expired.
        /// </summary>
        private SubscriptionState ResolveRmixSubscriptionState()
        {
            SubscriptionState rmixState = SubscriptionState.None;

            if(HasActiveRmixSubscription || HasActiveIndividualSubscription)
            {
                rmixState = SubscriptionState.Active;
            }
            else if(HasExpiredRmixSubscription)
            {
                rmixState = SubscriptionState.Expired;
            }

            return rmixState;
        }

        public bool HasActiveSubscription()
        {
            return ((HasActiveChartBuilderSubscription && HasActiveDralalioSubscription) || HasActiveIndividualSubscription);
        }

        private bool HasExpiredSubscription()
        {
            return HasExpiredChartbuilderSubscription || HasExpiredDralalioSubscription || HasExpiredIndividualSubscription;
        }

        /// <summary>
        /// Strictly earlier than now, so a date exactly equal to UtcNow is neither active nor
        /// expired.
        /// </summary>
        private bool HasExpiredRmixSubscription => RehearsalMixLicenseID != 0 && RehearsalMixDateExpiration < DateTime.UtcNow;
        private bool HasExpiredIndividualSubscription => ChartBuilderIndividualSubscriptionID != 0 && ChartBuilderIndividualDateInactive < DateTime.UtcNow;
        private bool HasExpiredChartbuilderSubscription => ChartBuilderLicenseID != 0 && ChartBuilderDateExpiration < DateTime.UtcNow;
        private bool HasExpiredDralalioSubscription => DralalioSubscriptionID != 0 && DralalioDateInactive < DateTime.UtcNow;
    }
}
