// Shared by the web remote pages. A command is a request "ping.html?command(args)": processModule runs its
// command block for any URL that has not returned before it (processModule.Routing.cs:430) and ping.html answers at once.
function send(cmd, after) {
    var x = new XMLHttpRequest();
    x.open('GET', 'ping.html?' + cmd);
    if (after) x.onload = after;
    x.send();
}
function reload() { location.reload(); }
// Opens page?name(arg); the page's handler reads arg.
function go(page, name, arg) { location = page + '?' + name + '(' + encodeURIComponent(arg) + ')'; }
// The list item in which an element matching sel was clicked, or null.
function itemOf(e, sel) {
    var a = e.target.closest(sel), li = a && a.closest('li');
    if (li) e.preventDefault();
    return li;
}
// <select data-on="A" data-off="B"> sends Control(A) or Control(B); <input or select data-cmd="C"> sends C(value);
// a checkbox inside an element with data-add="X(" data-remove="Y(" sends X(id) when checked, else Y(id).
document.addEventListener('change', function (e) {
    var t = e.target, box = t.closest('[data-add]');
    if (t.dataset.on) send('Control(' + (t.value == 'on' ? t.dataset.on : t.dataset.off) + ')');
    else if (t.dataset.cmd) send(t.dataset.cmd + '(' + encodeURIComponent(t.value) + ')');
    else if (box && t.type == 'checkbox') send((t.checked ? box.dataset.add : box.dataset.remove) + encodeURIComponent(t.id) + ')');
});
// Listed images wait in data-original.
document.addEventListener('DOMContentLoaded', function () {
    document.querySelectorAll('img[data-original]').forEach(function (i) { if (i.dataset.original) i.src = i.dataset.original; });
});
