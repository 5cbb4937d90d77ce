/*
 * Presents an editable constant variable dimension that can be shared through a library. Id and
 * LibraryObject read through to the wrapped dimension. The list constructor records whether the
 * report subscribes to that dimension and keeps this first value, so SubscriptionStatusChanged
 * reports whether the IsSubscribedFromLibrary setter has since changed it. Each added member is
 * wrapped in a view model and becomes the selected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers;
using QuasaRia.Core.Olap.Reports.Plugins;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableDimensions
{
    public class ConstantVariableDimensionViewModel : VariableDimensionViewModel, ILibraryObjectViewModel    {

        private ConstantVariableDimension constantDimension;

        /// <summary>
        /// Subscription state captured at load, which stays false for a dimension built by the
        /// report-only constructor.
        /// </summary>
        protected bool wasOriginallySubscribed;
        protected bool isSubscribedFromLibrary;
      
        public Guid Id { get { return constantDimension.Id; } }

        public override bool IsSubscribedFromLibrary
        {
             get 
             { 
                return isSubscribedFromLibrary; 
          
            }
            set
            {
                // Notifies only on a real change, and SubscriptionStatusChanged raises no
                // notification of its own.
                if ((IsSubscribedFromLibrary) != value)
                {     

                    isSubscribedFromLibrary = value;
                    RaisePropertyChanged(() => this.IsSubscribedFromLibrary);
                }
            }
        }
     
        public bool SubscriptionStatusChanged
        {
            get
            {
                return !(wasOriginallySubscribed == isSubscribedFromLibrary);
            }
        }

        public ILibraryObject LibraryObject
        {
            get 
            {
                return constantDimension;
            }
        }

        public ConstantVariableDimensionViewModel(OlapReport report) : base (report)
        {
            constantDimension = new ConstantVariableDimension();
            Dimension = constantDimension;
            this.fcClipboardItemType = "Constant";
        }
           
        /// <summary>
        /// Chaining to this(report) first builds a fresh dimension and sets the clipboard type.
        /// Both dimension fields are then replaced with the given dimension, and the cast throws if
        /// it is not a ConstantVariableDimension.
        /// </summary>
        public ConstantVariableDimensionViewModel(OlapReport report, Dimension dimension, IEnumerable<IVariableMember> members) : this(report)
        {
            
             constantDimension = (ConstantVariableDimension)dimension;
            Dimension = constantDimension;
            foreach (IVariableMember member in members)
            {
                AddMember(member);
            }
   
            // Each AddMember call selects its own member, so this resets the selection to the
            // first member, or to null when there are none.
            SelectedMember = Members.FirstOrDefault();

            isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(constantDimension.Id, report);
            wasOriginallySubscribed = isSubscribedFromLibrary;
         
        }

        public override void AddNewVariableMember()
        {
       
            // Starts with empty code and value variants and becomes selected through AddMember.
            ConstantVariableMember member = new ConstantVariableMember
            {
                Dimension = this.Dimension,
                CodeValue = new Variant(string.Empty) , 
                Value = new Variant(string.Empty)
            };
        
            AddMember(member);
        }


        public override VariableMemberViewModel AddMember( IVariableMember member)
        {
             // The cast throws for other member types. Unlike the as-of-date dimension, no
             // dimension check is made and existing members are kept.
             ConstantVariableMemberViewModel vm = new ConstantVariableMemberViewModel((ConstantVariableMember)member, Dimension);
            AddMember(vm);
            SelectedMember = vm;
            return vm;
        }

        /// <summary>
        /// Id reads through to the dimension, so it returns the new value after this call.
        /// </summary>
        public void RegenerateLibraryObjectId()
        {
            constantDimension.RegenerateLibraryObjectId();
        }

    }
}
