// Shared by webview.html and webviewl.html, the web display pages (WebView, webview.cs). The handler's
// {additionaljs} calls the set* functions and hidelements; the page then polls events.json?cb(displayid) and
// runs the queued commands, "Name(argument)" separated by '|' (processModule.SettingsAndStatus.cs:415).
function $(id) { return document.getElementById(id); }
// WPF colours are #AARRGGBB, CSS reads #RRGGBBAA.
function color(c) { return c && c.length == 9 ? '#' + c.substr(3) + c.substr(1, 2) : c; }
function setRotation(r) { $('view').style.transform = 'rotate(' + r + 'deg)'; }
function setWidth(w) { $('view').style.width = isNaN(w) ? w : w + 'px'; }
function setHeight(h) { $('view').style.height = h + 'px'; }
function setTaglineFont(f, c) { $('taglinef').style.fontFamily = f; $('taglinef').style.color = color(c); }
function setClockFont(f, c) { $('statustext').style.fontFamily = f; $('statustext').style.color = color(c); }
function setTimeTextFont(f, c) { $('progresscontainer').style.fontFamily = f; $('progresscontainer').style.color = color(c); }
function hidelements(list) { list.forEach(function (s) { var e = document.querySelector(s); if (e) e.style.display = 'none'; }); }

var trailerURL = '';
function showPoster(p) {
    $('posterIMG').src = p.poster || 'transparent.png';
    document.body.style.backgroundImage = p.background ? 'url("' + p.background + '")' : 'none';
    document.title = p.title || '';
    $('taglinef').textContent = p.tagline || '';
    $('headerIMG').src = p.headerIMG || 'transparent.png';
    $('resoutionIMG').src = p.resolutionIMG || 'transparent.png';
    $('audioIMG').src = p.audioIMG || 'transparent.png';
    $('aspectIMG').src = p.aspectIMG || 'transparent.png';
    $('mpaaIMG').src = p.mpaaIMG || 'transparent.png';
    $('studioIMG').src = p.studioIMG || 'transparent.png';
    if ($('logoIMG')) $('logoIMG').src = p.logo || 'transparent.png';
    $('star').textContent = p.TmdbVoteAverage / 2;
    $('rtcritic').textContent = p.RTcriticRating || '';
    $('trailerIMG').style.visibility = p.hasLocalTrailer ? 'visible' : 'hidden';
    trailerURL = p.trailerURL || '';
    $('motionposter').style.display = 'none';
    $('motionposter').pause();
}
// The poster's motion poster (movies/<folder>/<file>): a .gif in place of the poster, other files as a looping video.
function showMotionPoster(p) {
    var path = p.motionPosterPath || '', v = $('motionposter');
    if (/\.gif$/i.test(path)) { $('posterIMG').src = path; return; }
    v.src = path;
    v.style.display = 'block';
    v.play();
}
// ShowTimeListJSON: showtimes [{ logoWebPath, backgroundImageWebPath, mpaaImageWebPath, ShowtimeText }].
function displayShowTimes(list) {
    clearShowTimes();
    (list.showtimes || []).forEach(function (s) {
        var d = document.createElement('div');
        if (s.backgroundImageWebPath) d.style.backgroundImage = 'url("' + s.backgroundImageWebPath + '")';
        [s.logoWebPath, s.mpaaImageWebPath].forEach(function (src) {
            if (src) { var i = document.createElement('img'); i.src = src; d.appendChild(i); }
        });
        d.appendChild(document.createTextNode(s.ShowtimeText || ''));
        $('showtimes').appendChild(d);
    });
}
function clearShowTimes() { $('showtimes').innerHTML = ''; }
// TimeJSON: Progress (percent), StartTime, FinishTime, Show.
function updateTime(t) {
    $('progresscontainer').style.visibility = t.Show ? 'visible' : 'hidden';
    $('progress').value = t.Progress;
    $('starttime').textContent = t.StartTime;
    $('endtime').textContent = t.FinishTime;
}
function showMessage(text) { $('message').textContent = text; $('message').style.display = 'block'; }
function playTrailer(url) {
    if (!url) return;
    var v = $('trailer');
    v.src = url;
    v.style.display = 'block';
    v.onended = v.onerror = function () { v.style.display = 'none'; };
    v.play();
}
function run(c) {
    var i = c.indexOf('('), name = c.substring(0, i), arg = c.substring(i + 1, c.lastIndexOf(')'));
    if (name == 'UpdatePoster') showPoster(JSON.parse(arg));
    else if (name == 'ShowTrailer') playTrailer(arg);
    else if (name == 'ShowTrailerForCurrent') playTrailer(trailerURL);
    else if (name == 'SetRotation') setRotation(arg);
    else if (name == 'SetDim') $('view').style.opacity = 1 - arg;
    else if (name == 'ShowWebPage') { $('page').src = arg; $('page').style.display = 'block'; }
    else if (name == 'UpdateStatusMessage') $('statustext').textContent = arg;
    else if (name == 'UpdateRegistrationStatus') $('rtext').textContent = arg;
    else if (name == 'ShowMotionPoster') showMotionPoster(JSON.parse(arg));
    else if (name == 'displayShowTimes') displayShowTimes(JSON.parse(arg));
    else if (name == 'clearShowTimes') clearShowTimes();
    else if (name == 'UpdateTime') updateTime(JSON.parse(arg));
    else if (name == 'UpdateConnectionStatusJSON') {
        var c = JSON.parse(arg);
        $('connectiontext').textContent = c.isConnected ? c.connectedHostProperties : 'Not connected';
    }
    else if (name == 'updateLoadingStatus') $('loading').style.display = arg == 'True' ? 'block' : 'none';
    else if (name == 'updateDownloadStatus') $('downloading').style.display = arg == 'True' ? 'block' : 'none';
    else if (name == 'ShowMessageBox') showMessage(arg);
    else if (name == 'ShowUpdateMessage') showMessage('Update available: ' + arg);
    else if (name == 'Show') document.body.style.visibility = 'visible';
}
function poll() {
    var x = new XMLHttpRequest();
    x.open('GET', 'events.json?cb(' + document.body.dataset.displayid + ')');
    x.onload = function () { x.responseText.split('|').forEach(function (c) { if (c) run(c); }); };
    x.onloadend = function () { setTimeout(poll, 1000); };
    x.send();
}
document.addEventListener('DOMContentLoaded', function () { trailerURL = $('trailer').dataset.src; poll(); });
