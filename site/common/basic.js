// The desk pages' helpers: element lookup, delete confirmation, pop-up, chat marks.
function $(id) {
    return document.getElementById(id);
}

// Asks, then reloads the list with ?cmd=delete&id= (the list pages delete on it).
function ConfirmDelete(id, title) {
    if (confirm('确定删除“' + title + '”吗？')) {
        window.location = '?cmd=delete&id=' + id;
    }
}

// Shows a page in a box over this one; window.onscroll keeps the box in view.
function PopupShow(title, url) {
    var box = $('popup');
    if (!box) {
        box = document.createElement('div');
        box.id = 'popup';
        box.style.cssText = 'position:absolute;left:10%;width:80%;background:#FFFFFF;border:solid 1px #3368AA;';
        document.body.appendChild(box);
    }
    box.innerHTML = '<div style="background:#3368AA;color:#FFFFFF;padding:3px;">' + title
        + ' [<span style="cursor:pointer;" onclick="$(\'popup\').style.display=\'none\';">X</span>]</div>'
        + '<iframe src="' + url + '" style="width:100%;height:420px;border:0;"></iframe>';
    box.style.display = 'block';
    window.onscroll = function () {
        box.style.top = ((document.documentElement.scrollTop || document.body.scrollTop) + 40) + 'px';
    };
}

// Marks a colleague who wrote in the last minutes.
function AddBoard(item, checksum) {
    if (item) {
        item.style.color = '#FF0000';
        item.style.fontWeight = 'bold';
        item.innerHTML += ' [新消息]';
    }
}
