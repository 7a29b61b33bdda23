/*
 * Holds the display data for one subscription offer and raises PropertyChanged so that bound views
 * refresh. Each settable property compares the incoming value with its backing field and only
 * stores it and notifies when the two differ. Strings are compared ordinally. Price and
 * RenewalText have no backing fields and are computed on every read from the billing product, or
 * from CustomPrice when there is no product. Since nothing assigns those two directly, the setters
 * of BillingProduct and CustomPrice raise their notifications so that bindings re-read them. The
 * billing product can be set only once, through the constructor.
 */
using System;
using System.ComponentModel;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.XForms.ViewModels
{
    public class ChartbuilderSubscriptionProduct : INotifyPropertyChanged
    {
        private ChartBuilderBillingProductInfo billingProduct;
        private ChartBuilderSubscriptionType subscriptionType;
        private string title;
        private string subTitle;
        private string imageName;
        private string image2Name;
        private string name;
        private string subscriptionName;
        private string description;
        private string terms;
        private bool isPrimarySubscription;
        private string customPrice;

        public ChartbuilderSubscriptionProduct(ChartBuilderBillingProductInfo billingProduct)
        {
            // Assigning through the property runs the change check and raises the notifications. A
            // null product leaves the field null, so Price falls back to CustomPrice and
            // RenewalText stays null.
            BillingProduct = billingProduct;
        }

        public ChartBuilderBillingProductInfo BillingProduct
        {
            get { return this.billingProduct; }
            private set
            {
                // object.Equals counts two nulls as equal, so constructing with null stores
                // nothing and raises no events.
                if (Equals(this.billingProduct, value))
                {
                    return;
                }
                this.billingProduct = value;
                // Price and RenewalText are raised along with BillingProduct because both read
                // this field and have no setters of their own to announce a change.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Price)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RenewalText)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BillingProduct)));
            }
        }

        public ChartBuilderSubscriptionType SubscriptionType
        {
            get { return this.subscriptionType; }
            set
            {
                // Enum values compare by their underlying number, so reassigning the current type
                // raises nothing.
                if (this.subscriptionType == value)
                {
                    return;
                }
                this.subscriptionType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubscriptionType)));
            }
        }

        public string Title
        {
            get { return this.title; }
            set
            {
                // An ordinal comparison is case-sensitive and ignores culture, so "Pro" and "pro"
                // count as different and notify. Null against null counts as equal and is skipped.
                if (string.Equals(this.title, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        public string SubTitle
        {
            get { return this.subTitle; }
            set
            {
                if (string.Equals(this.subTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.subTitle = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubTitle)));
            }
        }

        public string ImageName
        {
            get { return this.imageName; }
            set
            {
                if (string.Equals(this.imageName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.imageName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageName)));
            }
        }

        public string Image2Name
        {
            get { return this.image2Name; }
            set
            {
                if (string.Equals(this.image2Name, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.image2Name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image2Name)));
            }
        }

        public string Name
        {
            get { return this.name; }
            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public string SubscriptionName
        {
            get { return this.subscriptionName; }
            set
            {
                if (string.Equals(this.subscriptionName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.subscriptionName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubscriptionName)));
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        public string Terms
        {
            get { return this.terms; }
            set
            {
                if (string.Equals(this.terms, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.terms = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Terms)));
            }
        }

        public bool IsPrimarySubscription
        {
            get { return this.isPrimarySubscription; }
            set
            {
                // Setting the same flag twice raises one event, for the first change only.
                if (this.isPrimarySubscription == value)
                {
                    return;
                }
                this.isPrimarySubscription = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPrimarySubscription)));
            }
        }
        
        /// <summary>
        /// Whenever a billing product is present, CustomPrice is ignored and the product's
        /// localized price is put into the PerMonthText format. Reading this with a product whose
        /// Info is null throws, because Info is dereferenced without a check.
        /// </summary>
        public string Price => BillingProduct != null ? string.Format(AppResources.PerMonthText, BillingProduct.Info.LocalizedPrice) : CustomPrice;
        
        public string CustomPrice
        {
            get { return this.customPrice; }
            set
            {
                if (string.Equals(this.customPrice, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.customPrice = value;
                // Price is raised even when a billing product is present and the custom value is
                // not shown, so bindings re-read Price after every real change.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Price)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomPrice)));
            }
        }

        /// <summary>
        /// With no billing product this returns null rather than text built from CustomPrice, so a
        /// custom-priced offer shows no renewal text.
        /// </summary>
        public string RenewalText => BillingProduct == null ? null : string.Format(AppResources.BillingTerm5Text, BillingProduct.Info.LocalizedPrice);
        
        /// <summary>
        /// The attribute targets the event's backing delegate field, so subscribers are left out
        /// when the object is serialized.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot lead to invoking null.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            propertyChanged?.Invoke(this, eventArgs);
        }
    }
}
