/*
 * A Yarn Spinner presenter that hands each line and each option set to another presenter, chosen
 * by the current node's "tags" header. The first alternate whose requiredTag equals one of the
 * node's tags is used; otherwise the default presenter is used. Start and completion notifications
 * go to every assigned presenter. The tasks those presenters return are discarded, and this
 * presenter reports completion at once.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Yarn.Unity;
using YarnTask = Yarn.Unity.YarnTask;

public class DialoguePresenterSelector : DialoguePresenterBase
{
        [Tooltip("The presenter to use if no tags match.")]
        public DialoguePresenterBase defaultPresenter;

        [System.Serializable]
        public struct PresenterOption
        {
            /// <summary>
            /// Compared with whole tags by exact, case-sensitive string equality.
            /// </summary>
            public string requiredTag;
            public DialoguePresenterBase presenter;
        }

        [Tooltip("List of alternate presenters to use based on tags.")]
        public List<PresenterOption> alternatePresenters;
        
        [Tooltip("Reference to the DialogueRunner to access Node tags.")]
        public DialogueRunner dialogueRunner;

        /// <summary>
        /// Holds the presenter picked by the most recent RunLineAsync or RunOptionsAsync call.
        /// </summary>
        private DialoguePresenterBase currentActivePresenter;

        void Start()
        {
        }

        public override YarnTask OnDialogueStartedAsync()
        {
            // Notify all presenters that dialogue has started
            foreach (var option in alternatePresenters)
            {
                if (option.presenter != null)
                    option.presenter.OnDialogueStartedAsync();
            }
            if (defaultPresenter != null)
                defaultPresenter.OnDialogueStartedAsync();

            return YarnTask.CompletedTask;
        }

        public override YarnTask OnDialogueCompleteAsync()
        {
            // Notify all presenters that dialogue has finished
            foreach (var option in alternatePresenters)
            {
                if (option.presenter != null)
                    option.presenter.OnDialogueCompleteAsync();
            }
            if (defaultPresenter != null)
                defaultPresenter.OnDialogueCompleteAsync();

            return YarnTask.CompletedTask;
        }

        private DialoguePresenterBase GetCurrentPresenter()
        {
            // With no runner or no current node there are no tags to read, so the default
            // presenter is returned.
            if (dialogueRunner != null && !string.IsNullOrEmpty(dialogueRunner.Dialogue.CurrentNode))
            {
                // Get tags for the current node
                string nodeTags = dialogueRunner.Dialogue.GetHeaderValue(dialogueRunner.Dialogue.CurrentNode, "tags");
                
                if (!string.IsNullOrEmpty(nodeTags))
                {
                    // Split() with no arguments splits on any whitespace and keeps empty entries,
                    // so two spaces in a row produce an empty tag.
                    string[] tags = nodeTags.Split();
                    
                    // Alternates are checked in list order, so when a node carries tags for two
                    // entries, the earlier entry wins; e.g. tags "phone shout" with entries
                    // [shout, phone] pick the shout presenter.
                    foreach (var option in alternatePresenters)
                    {
                        foreach (string tag in tags)
                        {
                            if (tag == option.requiredTag)
                            {
                                // A matched entry's presenter may be null. The callers then take
                                // their warning branch instead of falling back to the default
                                // presenter.
                                return option.presenter;
                            }
                        }
                    }
                }
            }

            return defaultPresenter;
        }

        public override YarnTask RunLineAsync(LocalizedLine dialogueLine, LineCancellationToken token)
        {
            currentActivePresenter = GetCurrentPresenter();

            if (currentActivePresenter != null)
            {
                return currentActivePresenter.RunLineAsync(dialogueLine, token);
            }
            else
            {
                // Fallback if no presenter is assigned (safety net)
                Debug.LogWarning("DialoguePresenterSelector: No valid presenter found for line.");
                return YarnTask.CompletedTask;
            }
        }

        public override YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] dialogueOptions, CancellationToken cancellationToken)
        {
            currentActivePresenter = GetCurrentPresenter();

            if (currentActivePresenter != null)
            {
                return currentActivePresenter.RunOptionsAsync(dialogueOptions, cancellationToken);
            }
            else
            {
                Debug.LogWarning("DialoguePresenterSelector: No valid presenter found for options.");
                // Returns the default value of YarnTask<DialogueOption> without choosing any
                // option.
                return default;
            }
        }
}
