// Browser side of the chat panel: the functions ChatPanelView and CopyButton call as B3Chat.*.
window.B3Chat = (function () {
    const byId = (id) => document.getElementById(id);
    let bubbleOpened = false;

    // Grows a textarea with its text; "rows" stays the smallest height.
    function resize(el) {
        el.style.height = "auto";
        el.style.height = el.scrollHeight + "px";
    }

    // The pinned flag follows the user's scrolling; a log not yet watched counts as pinned.
    function watchPinned(el) {
        if (el.b3Watched) return;
        el.b3Watched = true;
        el.b3Pinned = true;
        el.addEventListener("scroll", () => {
            el.b3Pinned = el.scrollHeight - el.scrollTop - el.clientHeight < 40;
        });
    }

    return {
        // Takes an element id or, failing that, a class name (every textarea with it).
        initAutoResize(idOrClass) {
            const one = byId(idOrClass);
            const els = one ? [one] : Array.from(document.getElementsByClassName(idOrClass));
            for (const el of els) {
                if (el.b3AutoResize) continue;
                el.b3AutoResize = true;
                el.addEventListener("input", () => resize(el));
                resize(el);
            }
        },

        // Enter sends (Shift+Enter is a new line): the text is taken out of the box and handed
        // to JsSendMessage, which puts it back when the send fails. The document listens, so a
        // composer rendered anew under the same id (after the voice picker, the block catalog or
        // the review card) still sends.
        bindEnterToSubmit(id, dotNetRef) {
            document.addEventListener("keydown", (e) => {
                const el = e.target;
                if (el.id !== id || e.key !== "Enter" || e.shiftKey || e.isComposing) return;
                e.preventDefault();
                const text = el.value;
                el.value = "";
                resize(el);
                dotNetRef.invokeMethodAsync("JsSendMessage", text);
            });
        },

        // Reports the text to JsDraftChanged once typing has paused for delayMs; the document
        // listens, as for Enter.
        bindDraft(id, dotNetRef, delayMs) {
            let timer = 0;
            document.addEventListener("input", (e) => {
                const el = e.target;
                if (el.id !== id) return;
                clearTimeout(timer);
                timer = setTimeout(() => dotNetRef.invokeMethodAsync("JsDraftChanged", el.value), delayMs);
            });
        },

        getTextareaValue(id) {
            const el = byId(id);
            return el ? el.value : "";
        },

        setTextareaValue(id, value) {
            const el = byId(id);
            if (!el) return;
            el.value = value ?? "";
            resize(el);
        },

        clearTextarea(id) {
            B3Chat.setTextareaValue(id, "");
        },

        focusElement(id) {
            byId(id)?.focus();
        },

        // Focuses the composer unless the user is busy elsewhere: nothing focused, or a
        // non-text control inside the panel, counts as idle.
        focusIfIdle(rootId, inputId) {
            const active = document.activeElement;
            const root = byId(rootId);
            const idle = !active || active === document.body ||
                (root && root.contains(active) && !/^(INPUT|TEXTAREA|SELECT)$/.test(active.tagName));
            if (idle) byId(inputId)?.focus();
        },

        scrollToBottom(id) {
            const el = byId(id);
            if (!el) return;
            watchPinned(el);
            el.scrollTop = el.scrollHeight;
            el.b3Pinned = true;
        },

        scrollToBottomIfPinned(id) {
            const el = byId(id);
            if (!el) return;
            watchPinned(el);
            if (el.b3Pinned) el.scrollTop = el.scrollHeight;
        },

        // True when the text reached the clipboard.
        async copyToClipboard(text) {
            try {
                await navigator.clipboard.writeText(text);
                return true;
            } catch {
                // No async clipboard (insecure page, permission refused): the old way.
                const ta = document.createElement("textarea");
                ta.value = text;
                ta.style.position = "fixed";
                ta.style.opacity = "0";
                document.body.appendChild(ta);
                ta.select();
                let ok = false;
                try { ok = document.execCommand("copy"); } catch { }
                ta.remove();
                return ok;
            }
        },

        getLocal(key) {
            return localStorage.getItem(key);
        },

        setLocal(key, value) {
            localStorage.setItem(key, value);
        },

        removeLocal(key) {
            localStorage.removeItem(key);
        },

        // Whether the panel was already opened since this page loaded; a reload clears it.
        wasBubbleAlreadyOpened() {
            return bubbleOpened;
        },

        markBubbleOpened() {
            bubbleOpened = true;
        },

        hardReload() {
            location.reload();
        }
    };
})();
