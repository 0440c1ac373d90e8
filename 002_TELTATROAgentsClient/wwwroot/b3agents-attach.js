// Browser side of file attachments: the picker, a drop onto the panel and paste each send their
// files up to ChatPanelView in base64 chunks.

// One slice of a file as base64 (a data: URL without its header).
function readBase64(blob) {
    return new Promise((resolve, reject) => {
        const reader = new FileReader();
        reader.onload = () => resolve(reader.result.slice(reader.result.indexOf(",") + 1));
        reader.onerror = () => reject(reader.error);
        reader.readAsDataURL(blob);
    });
}

// Begins one file, sends its chunks and completes it. A refused file (empty id) sends nothing.
async function sendFile(dotNetRef, file, isFolder, sliceBytes) {
    const previewUrl = file.type.startsWith("image/") ? URL.createObjectURL(file) : null;
    const id = await dotNetRef.invokeMethodAsync("BeginAttachment",
        file.name, file.type, file.size, previewUrl, isFolder);
    if (!id) {
        if (previewUrl) URL.revokeObjectURL(previewUrl);
        return;
    }

    let index = 0;
    try {
        for (let start = 0; start < file.size; start += sliceBytes, index++) {
            const chunk = await readBase64(file.slice(start, start + sliceBytes));
            // False: the upload is no longer wanted (removed, or it failed on the other side).
            if (!await dotNetRef.invokeMethodAsync("AppendAttachmentChunk", id, index, chunk)) {
                if (previewUrl) URL.revokeObjectURL(previewUrl);
                return;
            }
        }
    } catch {
        await dotNetRef.invokeMethodAsync("CancelAttachment", id, file.name + " could not be read.");
        if (previewUrl) URL.revokeObjectURL(previewUrl);
        return;
    }
    await dotNetRef.invokeMethodAsync("CompleteAttachment", id, index);
}

// entries: [{file, isFolder}], sent one file after another.
async function sendAll(dotNetRef, entries, sliceBytes) {
    if (entries.length === 0) return;
    await dotNetRef.invokeMethodAsync("StartAttaching");
    for (const { file, isFolder } of entries) {
        await sendFile(dotNetRef, file, isFolder, sliceBytes);
    }
}

// Wires the file input, drop onto main and paste into root. Returns {dispose} to undo it.
export function wire(root, main, fileInput, dotNetRef, sliceChars) {
    // Whole groups of 3 bytes, so each chunk's base64 decodes on its own.
    const sliceBytes = Math.max(3, Math.floor(sliceChars / 4) * 3);
    const hasFiles = (e) => e.dataTransfer && Array.from(e.dataTransfer.types).includes("Files");
    let hover = false;
    const setHover = (value) => {
        if (hover === value) return;
        hover = value;
        dotNetRef.invokeMethodAsync("SetDragHover", value);
    };

    const onChange = () => {
        const entries = Array.from(fileInput.files).map((file) => ({ file, isFolder: null }));
        fileInput.value = "";
        sendAll(dotNetRef, entries, sliceBytes);
    };

    const onDragOver = (e) => {
        if (!hasFiles(e)) return;
        e.preventDefault();
        setHover(true);
    };

    const onDragLeave = (e) => {
        if (!e.relatedTarget || !main.contains(e.relatedTarget)) setHover(false);
    };

    const onDrop = (e) => {
        if (!hasFiles(e)) return;
        e.preventDefault();
        setHover(false);
        // Read now: the drop's items are gone once this handler returns.
        const entries = [];
        for (const item of Array.from(e.dataTransfer.items)) {
            if (item.kind !== "file") continue;
            const file = item.getAsFile();
            const entry = item.webkitGetAsEntry ? item.webkitGetAsEntry() : null;
            if (file) entries.push({ file, isFolder: entry ? entry.isDirectory : null });
        }
        if (entries.length === 0) {
            dotNetRef.invokeMethodAsync("NotifyAttachmentError", "Nothing in that drop could be attached.");
            return;
        }
        sendAll(dotNetRef, entries, sliceBytes);
    };

    const onPaste = (e) => {
        const files = e.clipboardData ? Array.from(e.clipboardData.files) : [];
        if (files.length === 0) return; // Plain text pastes as usual.
        e.preventDefault();
        sendAll(dotNetRef, files.map((file) => ({ file, isFolder: null })), sliceBytes);
    };

    // One table serves both wiring and dispose, so they can't drift apart.
    const listeners = [
        [fileInput, "change", onChange],
        [main, "dragenter", onDragOver],
        [main, "dragover", onDragOver],
        [main, "dragleave", onDragLeave],
        [main, "drop", onDrop],
        [root, "paste", onPaste],
    ];
    for (const [el, type, handler] of listeners) el.addEventListener(type, handler);

    return {
        dispose() {
            for (const [el, type, handler] of listeners) el.removeEventListener(type, handler);
        }
    };
}

// Opens the OS file chooser.
export function openPicker(fileInput) {
    fileInput.click();
}

// Frees preview URLs made for image chips.
export function releasePreviews(urls) {
    for (const url of urls) URL.revokeObjectURL(url);
}
