// Stand-in for Yarn Spinner's presenter types (Yarn.Unity): lines, options and the presenter base class.
using System;
using System.Threading;
using UnityEngine;

namespace Yarn.Unity
{
    /// <summary>Marks a method as the handler of the `&lt;&lt;Name args&gt;&gt;` command.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class YarnCommandAttribute : Attribute
    {
        public YarnCommandAttribute(string name = null) => Name = name;
        public string Name { get; }
    }

    /// <summary>A line's text after markup (there is no markup here: the text as written).</summary>
    public struct MarkupParseResult
    {
        public string Text;
        public MarkupParseResult(string text) => Text = text;
        public override string ToString() => Text;
    }

    /// <summary>A line ready to show: "Name: text" gives CharacterName; trailing "#tag" words give Metadata.</summary>
    public class LocalizedLine
    {
        public string TextID;
        public string RawText;
        public MarkupParseResult Text;
        public MarkupParseResult TextWithoutCharacterName;
        public string CharacterName;
        public string[] Metadata = Array.Empty<string>();
    }

    public struct LineCancellationToken
    {
        public CancellationToken NextLineToken;
        public CancellationToken HurryUpToken;
        public bool IsNextLineRequested => NextLineToken.IsCancellationRequested;
        public bool IsHurryUpRequested => HurryUpToken.IsCancellationRequested;
    }

    public class DialogueOption
    {
        public int DialogueOptionID;
        public string TextID;
        public LocalizedLine Line;
        public bool IsAvailable = true;
        /// <summary>The node an option's trailing `&lt;&lt;jump Node&gt;&gt;` goes to, else null.</summary>
        public string DestinationNode;
    }

    /// <summary>A component the DialogueRunner hands lines and options to, awaiting what it returns.</summary>
    public abstract class DialoguePresenterBase : MonoBehaviour
    {
        public virtual YarnTask OnDialogueStartedAsync() => YarnTask.CompletedTask;
        public virtual YarnTask OnDialogueCompleteAsync() => YarnTask.CompletedTask;
        public virtual YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token) => YarnTask.CompletedTask;
        public virtual YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] dialogueOptions, CancellationToken cancellationToken) => default;
    }
}
