/*
 * Immutable description of an advice button's visibility, enabled state and status text, built
 * through three factories or the shared Invisible instance. Equality and hashing compare
 * visibility, text, text type and enabled state but leave out the settable Origin, so two statuses
 * that differ only in origin count as equal.
 */
using System;
using Valvirel.Library.Extensions.Analytics;

namespace valviRel.ServiceLayer.Entities
{
    public class AdviceButtonStatus : IEquatable<AdviceButtonStatus>
    {
        /// <summary>
        /// Hidden and disabled, with empty text, type None and no origin; _empty is a const, so its
        /// value is already fixed when this static initializer runs.
        /// </summary>
        public static AdviceButtonStatus Invisible { get; } = new AdviceButtonStatus(false, _empty, AdviceButtonStatusTextType.None, isEnabled: false, origin: null);
        private const string _empty = "";

        /// <summary>
        /// An error status is always shown but never enabled, and the message becomes the status
        /// text with type Error.
        /// </summary>
        public static AdviceButtonStatus CreateError(string error, AnalyticPropertyValue.AppOrigin? origin = null)
        {
            return new AdviceButtonStatus(isVisible: true, error, AdviceButtonStatusTextType.Error, isEnabled: false, origin: origin);
        }

        public static AdviceButtonStatus CreateDisabled(string statusText, AdviceButtonStatusTextType type, AnalyticPropertyValue.AppOrigin? origin = null)
        {
            return new AdviceButtonStatus(isVisible: true, statusText, type, isEnabled: false, origin: origin);
        }

        public static AdviceButtonStatus CreateVisible(string statusText, AdviceButtonStatusTextType type, bool isEnabled, AnalyticPropertyValue.AppOrigin? origin = null)
        {
            return new AdviceButtonStatus(isVisible: true, statusText, type, isEnabled: isEnabled, origin: origin);
        }

        public AdviceButtonStatus(bool isVisible, string statusText, AdviceButtonStatusTextType statusTextType, bool isEnabled, AnalyticPropertyValue.AppOrigin? origin)
        {
            IsVisible = isVisible;
            StatusText = statusText;
            StatusTextType = statusTextType;
            IsEnabled = isEnabled;
            Origin = origin;
        }

        public bool IsVisible { get; }
        public string StatusText { get; }
        public AdviceButtonStatusTextType StatusTextType { get; }
        public bool IsEnabled { get; }

        /// <summary>
        /// The only mutable member; changing it after a status is stored in a hash set or
        /// dictionary leaves its hash and equality unchanged.
        /// </summary>
        public AnalyticPropertyValue.AppOrigin? Origin { get; set; }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-397-and-xor chain wrap on overflow instead of
            // throwing, and a null StatusText adds 0.
            unchecked
            {
                int hashCode = IsVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ (StatusText != null ? StatusText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)StatusTextType;
                hashCode = (hashCode * 397) ^ IsEnabled.GetHashCode();
                return hashCode;
            }
        }

        public bool Equals(AdviceButtonStatus other)
        {
            // No == operator is declared on this class, so this is a reference null check.
            if (other == null)
            {
                return false;
            }
            
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IsVisible == other.IsVisible && 
                   StatusText == other.StatusText && 
                   StatusTextType == other.StatusTextType && 
                   IsEnabled == other.IsEnabled;
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            // Requires an exact type match, so an instance of a subclass never equals a plain
            // AdviceButtonStatus through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((AdviceButtonStatus)obj);
        }
    }
}
