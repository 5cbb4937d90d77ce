/*
 * Checks a proposed member name against the other members of its dimension, running the lookup on
 * a background task. The async Validate cancels any run still going, rejects blank names at once,
 * and rejects non-leaf names that start with a digit. It then runs the synchronous Validate on a
 * task over members from getMembersFunc. A lock-guarded cancellation token ties the calls
 * together: each new call cancels the previous token, and only the call owning the current token
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Humanizer;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Threading;

namespace QuasaRia.UI.WPF.Helpers.Validation
{
    /// <summary>
    /// A validatior for unique names within a dimension.
    /// </summary>
    /// <remarks>
    /// Two dimensions can share a parent/child name, but not within the same dimension.
    /// </remarks>
    public class UniqueNameValidator
    {
        /// <summary>
        /// Token of the latest background run, or null when no run is pending.
        /// </summary>
        private ThreadCancellationToken _threadCancellationToken;
        private readonly object _syncRoot = new object();

        /// <summary>
        /// async void: the result reaches the caller only through setValidationMessageAction.
        /// </summary>
        public async void Validate(string newName, Member memberBeingValidated,
            HierarchyNodeType nodeType,
            Action<string> setValidationMessageAction,
            Func<ThreadCancellationToken, IEnumerable<Member>> getMembersFunc)
        {
            //cancel any validation that is still running
            lock (_syncRoot)
            {
                if (_threadCancellationToken != null)
                    _threadCancellationToken.Cancel();
            }

            // The cancel above happens first, so an earlier run is told to stop even when this
            // call returns early.
            if (string.IsNullOrWhiteSpace(newName))
            {
                setValidationMessageAction("Name is required.");
                return;
            }

            // A leaf may start with a digit. For example, "1st Quarter" is accepted for a leaf but
            // rejected for any other node type.
            if (nodeType != HierarchyNodeType.Leaf && char.IsDigit(newName.First()))
            {
                setValidationMessageAction("Name must start with a non numeric character.");
                return;
            }
            
            ThreadCancellationToken token;
            lock (_syncRoot)
            {
                _threadCancellationToken = new ThreadCancellationToken();
                token = _threadCancellationToken;
            }

            try
            {
                var validationMessage = await ValidateAsync(newName, memberBeingValidated, getMembersFunc, token);
                setValidationMessageAction(validationMessage);
            }
            catch (OperationCanceledException)
            {
                // A newer call superseded this one and reports its own result.
            }
            lock (_syncRoot)
            {
                // A finishing older run must not clear a token that a newer call has already
                // stored.
                if (ReferenceEquals(_threadCancellationToken, token))
                    _threadCancellationToken = null;
            }
        }

        /// <summary>
        /// Returns null when the name is free. Null members never match, because m?. short-circuits
        /// the whole comparison.
        /// </summary>
        public string Validate(string newName, Member memberBeingValidated,
            IEnumerable<Member> membersInDimension)
        {
            string validationMessage = null;

            //Compared ignoring case, so that a case-only change of the member's own name is still valid for saving
            var member =
                membersInDimension.FirstOrDefault(
                    m => newName.Equals(m?.SelectionMember().UniqueName.ToName(), StringComparison.OrdinalIgnoreCase));
            // Matching the member's own entry is allowed. For example, renaming "sales" to "Sales"
            // passes.
            if (member != null && !ReferenceEquals(member, memberBeingValidated))
            {
                var memberType = member.GetType().GetClassDescription().Humanize(LetterCasing.LowerCase);
                validationMessage = $"There is another {memberType} with the same name '{newName}'. Please choose a different name.";
            }

            return validationMessage;
        }

        private async Task<string> ValidateAsync(string newName, Member memberBeingValidated,
            Func<ThreadCancellationToken, IEnumerable<Member>> getMembersFunc, ThreadCancellationToken threadCancellationToken)
        {
            // If the token is cancelled before the task starts, the await throws
            // OperationCanceledException, which the async Validate catches.
            return await Task.Factory.StartNew(() =>
                {
                    string validationMessage = null;
                    try
                    {
                        //to avoid not updating text boxes for instantiated members we are not checking the new name against itself
                        var membersInDimension = getMembersFunc.Invoke(threadCancellationToken);

                        validationMessage = Validate(newName, memberBeingValidated, membersInDimension);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged, and validationMessage stays null, which the
                        // caller receives as no message.
                        var log = Core.IoC.IocContainer.Instance.Get<Core.Logging.IOldLogger>();
                        log.Error<UniqueNameValidator>("An unexpected error occurred while validating a unique name.", ex);
                    }

                    return validationMessage;
                },
                threadCancellationToken.CancellationToken);
        }
    }
}
