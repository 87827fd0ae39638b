// The search panel: this PC, the LAN, or a web engine; each search is saved in the history.
var engines = {
    'http://www.baidu.com': [2, 'http://www.baidu.com/s?wd='],
    'http://www.g.cn': [3, 'http://www.google.com.hk/webhp?source=g_cn#hl=zh-CN&source=hp&q='],
    'http://www.sogou.com': [4, 'http://www.sogou.com/web?query='],
    'http://www.jike.com': [5, 'http://www.jike.com/so?q='],
    'http://www.yahoo.cn': [6, 'http://www.yahoo.cn/s?q='],
    'http://cn.bing.com': [7, 'http://cn.bing.com/search?q='],
    'http://www.70018.com': [9, 'http://www.70018.com/search/?q=']
};

function SearchGone() {
    var words = $('Words').value.replace(/^\s+|\s+$/g, '');
    if (words.length < 1) {
        return;
    }
    // The rest is encoded by the browser in the page's GB2312, as the pages read it.
    var q = words.replace(/%/g, '%25').replace(/&/g, '%26').replace(/#/g, '%23').replace(/\+/g, '%2B').replace(/\?/g, '%3F');
    var group = document.getElementsByName('Group');
    var from, url;
    if (group[0].checked) {
        from = 0;
        url = '/desk/search.aspx?m=local&q=' + q;
    } else if (group[1].checked) {
        from = 1;
        url = '/desk/search.aspx?m=lan&q=' + q;
    } else {
        var engine = engines[$('sengine').value];
        from = engine[0];
        url = engine[1] + q;
    }
    var x = new XMLHttpRequest();
    x.open('GET', '/desk/ajax/href.aspx?m=' + from + '&p=' + q, false);
    x.send(null);
    if (from > 1) {
        window.open(url);
    } else {
        window.location = url;
    }
}

// Checks the index-th radio button of that name.
function RadioAction(name, index) {
    document.getElementsByName(name)[index].checked = true;
}

// The engine list shows only for a web search (2).
function WebEngine(n) {
    $('web').style.display = n == 2 ? '' : 'none';
}
