// Stand-in for the Toolbelt.Blazor.HotKeys2 package (not served here): one keydown listener in
// wwwroot/hotkeys.js calls the handlers that a context registers, honouring Exclude.
using Microsoft.JSInterop;

namespace Toolbelt.Blazor.HotKeys2
{
    [Flags]
    public enum ModCode
    {
        None = 0,
        Shift = 1,
        Ctrl = 2,
        Alt = 4,
        Meta = 8
    }

    /// <summary>Keys by their KeyboardEvent.code without the "Key" prefix.</summary>
    public enum Code
    {
        C,
        G,
        L,
        M
    }

    /// <summary>Where a hot key is ignored: the kind of element that has the focus.</summary>
    [Flags]
    public enum Exclude
    {
        None = 0,
        TextArea = 1,
        InputText = 2,
        InputNonText = 4
    }

    public class HotKeyOptions
    {
        public string Description { get; set; }

        /// <summary>
        /// In this stub Exclude defaults to None, and Add sends None when options are null, so a
        /// key also fires while a text input or text area has the focus. In the package the option
        /// defaults to excluding those two kinds of element.
        /// </summary>
        public Exclude Exclude { get; set; }
    }

    public class HotKeys
    {
        private readonly IJSRuntime _jsRuntime;
        private int _lastContextId;

        public HotKeys(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public HotKeysContext CreateContext() => new(_jsRuntime, ++_lastContextId);
    }

    public class HotKeysContext : IAsyncDisposable
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly int _id;
        private readonly List<Func<Task>> _handlers = new();
        private readonly DotNetObjectReference<HotKeysContext> _reference;

        internal HotKeysContext(IJSRuntime jsRuntime, int id)
        {
            _jsRuntime = jsRuntime;
            _id = id;
            _reference = DotNetObjectReference.Create(this);
        }

        public HotKeysContext Add(ModCode modifiers, Code code, Action action, HotKeyOptions options) =>
            Add(modifiers, code, () => { action(); return Task.CompletedTask; }, options);

        public HotKeysContext Add(ModCode modifiers, Code code, Func<Task> action, HotKeyOptions options)
        {
            _handlers.Add(action);
            _ = _jsRuntime.InvokeVoidAsync("stubHotKeys.add", _reference, _id, _handlers.Count - 1, $"Key{code}", (int)modifiers, (int)(options?.Exclude ?? Exclude.None)).AsTask();
            return this;
        }

        [JSInvokable]
        public Task Invoke(int index) => _handlers[index]();

        public async ValueTask DisposeAsync()
        {
            await _jsRuntime.InvokeVoidAsync("stubHotKeys.remove", _id);
            _reference.Dispose();
        }
    }
}
