// Browser functions that the markup of ActiveFieldControl calls.

// Keeps only the options of the drop-down in table whose text contains text (asked for when not given); "" shows all.
function FilterDropDown(table, text) {
    if (text === undefined) text = prompt('Show the values that contain:', '');
    if (text === null) return;
    var select = table.getElementsByTagName('select')[0];
    if (!select.allOptions) select.allOptions = Array.prototype.slice.call(select.options);
    select.options.length = 0;
    for (var i = 0; i < select.allOptions.length; i++) {
        if (select.allOptions[i].text.toLowerCase().indexOf(text.toLowerCase()) >= 0) select.appendChild(select.allOptions[i]);
    }
}

// Keeps only the checkbox or radio items in table whose label contains text (asked for when not given); "" shows all.
function FilterCheckboxes(table, text) {
    if (text === undefined) text = prompt('Show the values that contain:', '');
    if (text === null) return;
    var inputs = table.getElementsByTagName('input');
    for (var i = 0; i < inputs.length; i++) {
        var label = inputs[i].parentNode.getElementsByTagName('label')[0];
        if (label) inputs[i].parentNode.style.display = label.textContent.toLowerCase().indexOf(text.toLowerCase()) >= 0 ? '' : 'none';
    }
}

// Lists in promptDiv the entries of textbox.typeahead that begin with the line being typed; a click puts one in its place.
function TypeAhead(textbox, promptDiv) {
    var value = textbox.value;
    var caret = textbox.selectionStart == null ? value.length : textbox.selectionStart;
    var start = value.lastIndexOf('\n', caret - 1) + 1;
    var end = value.indexOf('\n', caret) < 0 ? value.length : value.indexOf('\n', caret);
    var line = value.substring(start, end).toLowerCase();
    promptDiv.innerHTML = '';
    if (line == '') return;
    (textbox.typeahead || []).forEach(function (entry) {
        if (entry.toLowerCase().indexOf(line) != 0 || entry.toLowerCase() == line) return;
        var choice = document.createElement('a');
        choice.href = 'javascript:void(0);';
        choice.style.display = 'block';
        choice.appendChild(document.createTextNode(entry));
        choice.onclick = function () {
            textbox.value = value.substring(0, start) + entry + value.substring(end);
            promptDiv.innerHTML = '';
            textbox.focus();
        };
        promptDiv.appendChild(choice);
    });
}

// Covers the window with a translucent layer, so that nothing else is clicked while the post back runs.
function CoverPageOnPostBack(element) {
    var cover = document.createElement('div');
    cover.className = 'ActiveFieldCover';
    cover.style.cssText = 'position: fixed; left: 0; top: 0; width: 100%; height: 100%; z-index: 10000; background-color: #ffffff; opacity: 0.5; cursor: wait;';
    document.body.appendChild(cover);
}
