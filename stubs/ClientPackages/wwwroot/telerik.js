// Stand-in for Telerik UI for Blazor: browser helpers of the editor and tooltip stand-ins.
const ranges = new WeakMap();

export function editorInit(el, dotnet) {
    let timer = null;
    const send = () => { clearTimeout(timer); timer = null; dotnet.invokeMethodAsync('EditorInput', el.innerHTML); };
    el.addEventListener('input', () => { clearTimeout(timer); timer = setTimeout(send, 200); });
    el.addEventListener('blur', () => { if (timer) send(); });
    const save = () => {
        const sel = document.getSelection();
        if (sel.rangeCount && el.contains(sel.anchorNode)) ranges.set(el, sel.getRangeAt(0).cloneRange());
    };
    el.addEventListener('keyup', save);
    el.addEventListener('mouseup', save);
    el.addEventListener('blur', save);
}

export function editorSet(el, html) {
    if (el.innerHTML !== html) el.innerHTML = html;
}

function restore(el) {
    el.focus();
    const range = ranges.get(el);
    const sel = document.getSelection();
    sel.removeAllRanges();
    if (range) { sel.addRange(range); return; }
    const end = document.createRange();
    end.selectNodeContents(el);
    end.collapse(false);
    sel.addRange(end);
}

export function editorExec(el, command, argument) {
    if (!el.contains(document.getSelection().anchorNode)) restore(el);
    document.execCommand(command, false, argument);
    return el.innerHTML;
}

export function editorInsert(el, html) {
    restore(el);
    if (!document.execCommand('insertHTML', false, html)) el.insertAdjacentHTML('beforeend', html);
    ranges.delete(el);
    return el.innerHTML;
}

export function tooltip(tip, selector) {
    document.addEventListener('mouseover', e => {
        const target = selector && e.target.closest ? e.target.closest(selector) : null;
        if (!target) { tip.style.display = 'none'; return; }
        const r = target.getBoundingClientRect();
        tip.style.display = 'block';
        tip.style.left = Math.max(4, r.left) + 'px';
        tip.style.top = Math.max(4, r.top - tip.offsetHeight - 6) + 'px';
    });
}
