// Stand-in for the script of Toolbelt.Blazor.HotKeys2 (not served here): one keydown listener that
// calls the .NET handler of each matching hot key unless the focused element is excluded.
window.stubHotKeys = (() => {
    const keys = [];
    const textTypes = ['text', 'password', 'email', 'search', 'url', 'tel', 'number'];
    // 1 = textarea, 2 = text input, 4 = other input (the Exclude flags), 0 = anything else
    const kindOf = target => {
        const tag = ((target && target.tagName) || '').toLowerCase();
        if (tag === 'textarea') return 1;
        if (tag !== 'input') return 0;
        return textTypes.includes(target.type) ? 2 : 4;
    };
    document.addEventListener('keydown', e => {
        const mods = (e.shiftKey ? 1 : 0) | (e.ctrlKey ? 2 : 0) | (e.altKey ? 4 : 0) | (e.metaKey ? 8 : 0);
        for (const key of keys) {
            if (key.code === e.code && key.mods === mods && (key.exclude & kindOf(e.target)) === 0) {
                e.preventDefault();
                key.target.invokeMethodAsync('Invoke', key.index);
            }
        }
    });
    return {
        add: (target, context, index, code, mods, exclude) => keys.push({ target, context, index, code, mods, exclude }),
        remove: context => {
            for (let i = keys.length - 1; i >= 0; i--) {
                if (keys[i].context === context) keys.splice(i, 1);
            }
        }
    };
})();
