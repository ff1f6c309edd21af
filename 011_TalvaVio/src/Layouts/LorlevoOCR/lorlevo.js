// Client side of the Lorlevo OCR pages: the ocrconfig links, the dialog actions, the wsConvert choices.
function ws_back() { return "&BACK=" + encodeURIComponent(location.href); }
function ws_editdefaultlang(web) { location.href = web + "/_layouts/15/LorlevoOCR/ocrlangedit.aspx?IsDlg=1" + ws_back(); }
function ws_addnewitem(web) { location.href = web + "/_layouts/15/LorlevoOCR/ocrconfigedit.aspx?IsDlg=1" + ws_back(); }
function ws_edititem(id, web) { location.href = web + "/_layouts/15/LorlevoOCR/ocrconfigedit.aspx?ID=" + id + ws_back(); }
function ws_delitem(id, web) { location.href = web + "/_layouts/15/LorlevoOCR/ocrconfigdelete.aspx?ID=" + id + ws_back(); }

// tbAction / fldClose: CLOSE closes the dialog or goes back to tbBackURL; PROCESS posts the page again after a short wait.
function ws_action(actionId, backId) {
    var a = document.getElementById(actionId), b = backId ? document.getElementById(backId) : null;
    if (!a) return;
    if (a.value == "PROCESS") setTimeout(function () { document.forms[0].submit(); }, 2000);
    else if (a.value == "CLOSE") {
        if (b && b.value && b.value != "CLOSE") location.href = b.value;
        else if (window.opener) window.close();
        else history.back();
    }
}

function ws_usesecond() {
    var l2 = document.getElementById("cbLang2");
    l2.style.display = document.getElementById("cbUseSecond").checked ? "" : "none";
    if (l2.style.display == "none") l2.value = document.getElementById("cbLang1").value;
}

function ws_newname() {
    document.getElementById("lblNewDocName").style.display = document.getElementById("rbNewDocument").checked ? "" : "none";
}
