// 试卷页面运行库：PaperPageWebkit调用的页面函数。每个交互是页面中id为交互Sid的输入元素；取值函数总返回字符串或数字，不返回null。
var focusSid = "", flagStates = {}, flagTexts = {};
function element(sid) { return document.getElementById(sid); }
function setInteractionReplyContent(sid, value) { var e = element(sid); if (e) e.value = value == null ? "" : value; }
function getInteractionReplyContent(sid) { var e = element(sid); return e && e.value != null ? String(e.value) : ""; }
function setInteractionReplyState(sid, done) { var e = element(sid); if (e) e.setAttribute("data-done", done ? "1" : "0"); }
function setInteractionFlagState(sid, state) { flagStates[sid] = state; }
function getInteractionFlagState(sid) { return flagStates[sid] || 0; }
function setInteractionFlagText(sid, text) { flagTexts[sid] = text == null ? "" : text; }
function getInteractionFlagText(sid) { return flagTexts[sid] || ""; }
function setInteractionFocus(sid) { var e = element(sid); focusSid = sid; if (e && e.focus) e.focus(); }
function getInteractionFocus() { return focusSid; }
function enterReviewMode() { var list = document.getElementsByTagName("input"); for (var i = 0; i < list.length; i++) list[i].readOnly = true; }
document.addEventListener("focusin", function (e) { if (e.target && e.target.id) focusSid = e.target.id; });
