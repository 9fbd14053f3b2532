// Global functions called from .NET (IJSRuntime) and from inline onclick/onchange attributes in the markup.

// --- Page helpers ---

function ScrollToTop() {
    window.scrollTo(0, 0);
}

function ClickeElementById(elementId) {
    var el = document.getElementById(elementId);
    if (el) el.click();
}

// Tag name of the focused element, e.g. "TEXTAREA".
function getCurrentElement() {
    return document.activeElement ? document.activeElement.tagName : "";
}

function clearSessionStorage() {
    sessionStorage.clear();
}

function SendLocalEmail(toAddress, subject, body) {
    window.location.href = "mailto:" + encodeURIComponent(toAddress) +
        "?subject=" + encodeURIComponent(subject) + "&body=" + encodeURIComponent(body);
}

// bytes: Uint8Array (binary interop) or a base64 string (JSON interop).
function BlazorDownloadFile(filename, contentType, bytes) {
    if (typeof bytes === "string") {
        var bin = atob(bytes);
        var arr = new Uint8Array(bin.length);
        for (var i = 0; i < bin.length; i++) arr[i] = bin.charCodeAt(i);
        bytes = arr;
    }
    var url = URL.createObjectURL(new Blob([bytes], { type: contentType }));
    var a = document.createElement("a");
    a.href = url;
    a.download = filename;
    document.body.appendChild(a);
    a.click();
    a.remove();
    URL.revokeObjectURL(url);
}

// Calls the [JSInvokable("BelraNo.Client")] method of the last registered component when the page is closed.
var saveOnCloseRef = null;
function SaveOnClose(dotNetRef) {
    if (!saveOnCloseRef) {
        window.addEventListener("beforeunload", function () {
            if (saveOnCloseRef) saveOnCloseRef.invokeMethodAsync("BelraNo.Client");
        });
    }
    saveOnCloseRef = dotNetRef;
}

// Insights page: highlights the chosen view button (0 Node, 1 Quiz, 2 Module, 3 Course).
function InsightsViewType(viewType) {
    ["Node", "Quiz", "Module", "Course"].forEach(function (name, i) {
        var el = document.getElementById("Insights-" + name);
        if (el) el.style.backgroundColor = i === viewType ? "#DBFFEB" : "white";
    });
}

// --- Collapsible chapter lists (ids Node-n, Chevron-n, Block-n) ---

function setBlock(n, open) {
    var block = document.getElementById("Block-" + n);
    var chevron = document.getElementById("Chevron-" + n);
    if (block) block.style.display = open ? "" : "none";
    if (chevron) chevron.src = open ? "/images/Up.svg" : "/images/Down.svg";
}

function expand(n) {
    var block = document.getElementById("Block-" + n);
    if (block) setBlock(n, block.style.display === "none");
}

function closeAll() {
    document.querySelectorAll("[id^='Block-']").forEach(function (b) { setBlock(b.id.substring(6), false); });
}

function openAll() {
    document.querySelectorAll("[id^='Block-']").forEach(function (b) { setBlock(b.id.substring(6), true); });
}

// Group page: turns the chevron of a group (id chevron-{id}) while Bootstrap collapses #group-{id}.
function changeImage(groupId) {
    var img = document.getElementById("chevron-" + groupId);
    if (img) img.style.transform = img.style.transform ? "" : "rotate(180deg)";
}

// --- Image upload: <input id="fileInput" onchange="LoadImage(event)"> shows the file in #image-preview ---

function LoadImage(event) {
    var file = event.target.files && event.target.files[0];
    var el = document.getElementById("image-preview");
    if (!file || !el) return;
    var img = el.tagName === "IMG" ? el : el.querySelector("img");
    var reader = new FileReader();
    reader.onload = function () { if (img) img.src = reader.result; };
    reader.readAsDataURL(file);
}

// --- Quiz game widget (iframe id popupIframe) ---

// Sends {userId, userName, nodeId} to the game in the iframe.
function loadIframe(message) {
    var frame = document.getElementById("popupIframe");
    if (!frame) return;
    var send = function () { if (frame.contentWindow) frame.contentWindow.postMessage(message, "*"); };
    frame.onload = send;
    send();
}

// The game posts {badgeName, points} to this window; they go to the last registered CourseContentView.
var quizWidgetRef = null;
function initializeQuizWidget(dotNetRef) {
    if (!quizWidgetRef) {
        window.addEventListener("message", function (e) {
            var d = e.data;
            if (!quizWidgetRef || !d || typeof d !== "object" || !("badgeName" in d || "points" in d)) return;
            var points = d.points == null || isNaN(parseInt(d.points)) ? null : parseInt(d.points);
            quizWidgetRef.invokeMethodAsync("SaveWidgetResults", d.badgeName || null, points);
        });
    }
    quizWidgetRef = dotNetRef;
}

// --- Read aloud (Web Speech API); voices listed in <select id="voices"> ---

var speechLang = "en";
function init(lang) {
    speechLang = lang || "en";
    if (!window.speechSynthesis) return;
    var fill = function () {
        var select = document.getElementById("voices");
        if (!select) return;
        var voices = speechSynthesis.getVoices();
        var mine = voices.filter(function (v) { return v.lang.toLowerCase().indexOf(speechLang.toLowerCase()) === 0; });
        select.innerHTML = "";
        (mine.length ? mine : voices).forEach(function (v) {
            var opt = document.createElement("option");
            opt.value = v.name;
            opt.textContent = v.name + " (" + v.lang + ")";
            select.appendChild(opt);
        });
    };
    fill();
    speechSynthesis.onvoiceschanged = fill;
}

function htmlToText(html) {
    var div = document.createElement("div");
    div.innerHTML = html || "";
    return div.textContent || "";
}

// content: the ContentDto as JSON (camelCase); speed: 0.25 - 2.
function speakNow(content, lang, speed) {
    if (!window.speechSynthesis || !content) return;
    var parts = [content.contentString, content.secondColumn];
    if (content.quiz) parts.push(content.quiz.question);
    if (content.textQuestion) parts.push(content.textQuestion.text, content.textQuestion.question);
    var text = parts.filter(Boolean).map(htmlToText).join("\n");
    speechSynthesis.cancel();
    var u = new SpeechSynthesisUtterance(text);
    u.lang = lang || speechLang;
    u.rate = speed || 1;
    var select = document.getElementById("voices");
    var voice = select && speechSynthesis.getVoices().find(function (v) { return v.name === select.value; });
    if (voice) u.voice = voice;
    speechSynthesis.speak(u);
}

function stop() {
    if (window.speechSynthesis) speechSynthesis.cancel();
}

// --- Webcam ---
// The Webcam component renders <video id="webcam-video" autoplay playsinline muted></video>.
// startWebcam/stopWebcam fill/empty it; errors (no camera, permission denied) reject the call, i.e. throw a JSException in .NET.
// Callbacks into .NET (component methods marked [JSInvokable]):
//   OnUserInactive()  - no mouse/keyboard/touch/scroll activity for inactivityTimeout milliseconds (initializeInactivityTimer).
//   OnUserActive()    - first activity after activateWebcamOnUserActivity; the webcam has been started just before.

var activityEvents = ["mousemove", "mousedown", "keydown", "touchstart", "scroll"];
var webcamStream = null;
var inactivityTimer = null;
var inactivityRef = null;
var inactivityMs = 0;

function resetInactivityTimer() {
    clearTimeout(inactivityTimer);
    inactivityTimer = setTimeout(function () { inactivityRef.invokeMethodAsync("OnUserInactive"); }, inactivityMs);
}

function initializeInactivityTimer(dotNetRef, inactivityTimeout) {
    inactivityRef = dotNetRef;
    inactivityMs = inactivityTimeout;
    activityEvents.forEach(function (e) { window.addEventListener(e, resetInactivityTimer, true); });
    resetInactivityTimer();
}

function activateWebcamOnUserActivity(dotNetRef) {
    var onActivity = function () {
        activityEvents.forEach(function (e) { window.removeEventListener(e, onActivity, true); });
        startWebcam(dotNetRef).then(function () { dotNetRef.invokeMethodAsync("OnUserActive"); });
    };
    activityEvents.forEach(function (e) { window.addEventListener(e, onActivity, true); });
}

async function startWebcam(dotNetRef) {
    if (!webcamStream) webcamStream = await navigator.mediaDevices.getUserMedia({ video: true, audio: false });
    var video = document.getElementById("webcam-video");
    if (video) video.srcObject = webcamStream;
}

function stopWebcam(dotNetRef) {
    if (webcamStream) webcamStream.getTracks().forEach(function (t) { t.stop(); });
    webcamStream = null;
    var video = document.getElementById("webcam-video");
    if (video) video.srcObject = null;
}
