/*
 * Wraps a BucketMember so it can be edited. The name is held in the view model, while the caption
 * is written straight through to the member. Each setter recomputes its own validation message and
 * raises change notifications for the value, that message, Error and HasError, so bound error
 * displays refresh together. The name reaches the member's UniqueName when the owning dimension is
 * renamed (OnDimensionRenamed) and on Save; only Save also sets CodeValue. Validate reports blank
 * values as error-level messages, separately from the IDataErrorInfo strings.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using QuasaRia.Core.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing
{
    public abstract class BucketMemberViewModel : QuasaRiaViewModel, INameable, IDataErrorInfo
    {

        /// <summary>
        /// Edited name, kept apart from Member.UniqueName so typing does not change the member
        /// until Save or a dimension rename.
        /// </summary>
        protected string name;

        public BucketMember Member { get; private set; }

        public string Name
        {
            get { return name; }
            set
            {
                // Null input becomes an empty string after cleaning. The comparison uses the
                // cleaned value, so input that cleans to the current name raises no notifications.
                var newName = value?.RemoveInvalidCharacters() ?? string.Empty;
                if (this.Name != newName)
                {
                    // The message is set before the notifications below, so listeners read the new
                    // value; whitespace-only names count as blank.
                    NameValidationMessage = string.IsNullOrWhiteSpace(newName) ? "Name is blank." : null;
                    name = newName;
                    this.RaisePropertyChanged(() => this.Name);
                    this.RaisePropertyChanged(() => this.NameValidationMessage);
                    this.RaisePropertyChanged(() => this.Error);
                    this.RaisePropertyChanged(() => this.HasError);
                }
            }
        }

        public string NameValidationMessage { get; private set; }

        public string Caption
        {
            get { return this.Member.Caption; }
            set
            {
                // Caption reads through Member, so this compares against the member's current
                // caption; a blank caption is still stored, with a message set.
                if (this.Caption != value)
                {
                    CaptionValidationMessage = string.IsNullOrWhiteSpace(value) ? "Caption is blank." : null;
                    this.Member.Caption = value;
                    this.RaisePropertyChanged(() => this.Caption);
                    this.RaisePropertyChanged(() => this.CaptionValidationMessage);
                    this.RaisePropertyChanged(() => this.Error);
                    this.RaisePropertyChanged(() => this.HasError);
                }
            }
        }

        public string CaptionValidationMessage { get; set; }

        public bool HasError => !string.IsNullOrWhiteSpace(Error);

        /// <summary>
        /// Joins the non-blank messages with a newline, for example "Name is blank." and "Caption
        /// is blank." on two lines when both are empty; HasError treats a whitespace-only result as
        /// no error.
        /// </summary>
        public virtual string Error => new[] { NameValidationMessage, CaptionValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);

        /// <summary>
        /// IDataErrorInfo lookup: only the exact, case-sensitive column names "Name" and "Caption"
        /// return a message.
        /// </summary>
        public virtual string this[string columnName] => columnName == "Name" ? NameValidationMessage : columnName == "Caption" ? CaptionValidationMessage : null;

        public BucketMemberViewModel(BucketMember member)
        {
            Contract.RequiresNotNull(member, nameof(member));

            Member = member;
            // The initial name comes from the member's UniqueName and is null when that is null.
            // Both messages start null, so no error shows until a setter runs, though Validate
            // still flags blanks.
            name = member.UniqueName?.ToName();
        }

        /// <summary>
        /// The new unique name is built from this view model's own Name through the member's
        /// dimension. Name is raised even though its value is unchanged, so bindings re-read it.
        /// </summary>
        public void OnDimensionRenamed(string name)
        {
            // A null name is skipped; an empty name, as the setter produces, still goes through.
            if (this.Name != null)
            {
                this.Member.UniqueName = this.Member.Dimension.CreateChildUniqueName(this.Name);
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        /// <summary>
        /// Checks blank name and blank caption independently, so one member can add two messages;
        /// the dimension view model collects these into its own result.
        /// </summary>
        public virtual IEnumerable<ValidationMessage> Validate()
        {
            var result = new List<ValidationMessage>();

            if (string.IsNullOrWhiteSpace(Name))
            {
                result.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "A bucket member is missing a name.",
                    ValidatedObject = this
                });
            }

            if (string.IsNullOrWhiteSpace(Caption))
            {
                result.Add(new ValidationMessage
                {
                    Level = ValidationLevel.Error,
                    Message = "A bucket member is missing a caption.",
                    ValidatedObject = this
                });
            }

            return result.AsEnumerable();
        }

        public virtual void Save()
        {
            // The unique name is rebuilt from the current name each time Save runs.
            this.Member.UniqueName = this.Member.Dimension.CreateChildUniqueName(name);
            
            int foo;
            // Names that parse as an int get a numeric code value and all others a string one:
            // "12" gives Variant(12), while "12a", "1.5" or a value past int range stay strings.
            if (int.TryParse(name, out foo))
            {
                this.Member.CodeValue = new Variant(foo);
            }
            else
            {
                this.Member.CodeValue = new Variant(name);
            }
        }
    }
}
