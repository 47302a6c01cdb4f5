// The browser functions of src/TEMPLATE/LAYOUTS/ActiveField/ActiveField.js, on markup of the shape that ActiveFieldControl writes.
const test = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const path = require('path');
const { JSDOM } = require('jsdom');

const script = fs.readFileSync(path.join(__dirname, '../src/TEMPLATE/LAYOUTS/ActiveField/ActiveField.js'), 'utf8');

function page(body) {
    const dom = new JSDOM('<body>' + body + '<script>' + script + '</script></body>', { runScripts: 'dangerously' });
    dom.window.prompt = () => 're';
    return dom.window;
}

const layout = (list, filter) => "<table border='0' cellspacing='0' cellpadding='0' width='100%'><tr><td style='vertical-align: top;'><DIV>" + list +
    "</DIV></td><td><nobr><a id='filter' href='javascript:void(0);' onclick='" + filter + "(this.parentNode.parentNode.parentNode.parentNode.parentNode);'>f</a>" +
    "<a id='all' href='javascript:void(0);' onclick='" + filter + "(this.parentNode.parentNode.parentNode.parentNode.parentNode, \"\");'>a</a></nobr></td></tr></table>";

test('FilterDropDown keeps the options that contain the text asked for, and "" shows them all', () => {
    const window = page(layout('<select><option value=""></option><option value="red">Red</option><option value="green">Green</option><option value="grey">GREY</option></select>', 'FilterDropDown'));
    const texts = () => Array.from(window.document.querySelector('select').options).map(o => o.text).join('|');
    window.document.getElementById('filter').click();
    assert.strictEqual(texts(), 'Red|Green|GREY');
    window.FilterDropDown(window.document.querySelector('table'), 'GR');
    assert.strictEqual(texts(), 'Green|GREY');
    window.document.getElementById('all').click();
    assert.strictEqual(texts(), '|Red|Green|GREY');
});

test('FilterCheckboxes hides the items whose label does not contain the text', () => {
    const items = ['red', 'Blue', 'Green'].map((v, i) => '<tr><td><input id="c_' + i + '" type="checkbox" value="' + v + '" /><label for="c_' + i + '">' + v + '</label></td></tr>').join('');
    const window = page(layout('<table id="c">' + items + '</table>', 'FilterCheckboxes'));
    const shown = () => Array.from(window.document.querySelectorAll('#c td')).filter(td => td.style.display != 'none').map(td => td.textContent).join('|');
    window.document.getElementById('filter').click();
    assert.strictEqual(shown(), 'red|Green');
    window.document.getElementById('all').click();
    assert.strictEqual(shown(), 'red|Blue|Green');
});

test('TypeAhead suggests the earlier values that begin with the line typed, and puts the one chosen in its place', () => {
    const window = page('<textarea id="t"></textarea><div id="promptdiv_t"></div>');
    const textbox = window.document.getElementById('t'), prompt = window.document.getElementById('promptdiv_t');
    textbox.typeahead = ['Bank of York', 'Bank of Canada', 'ABC'];
    textbox.value = 'ABC\nbank';
    window.TypeAhead(textbox, prompt);
    assert.deepStrictEqual(Array.from(prompt.querySelectorAll('a')).map(a => a.textContent), ['Bank of York', 'Bank of Canada']);
    prompt.querySelectorAll('a')[1].click();
    assert.strictEqual(textbox.value, 'ABC\nBank of Canada');
    assert.strictEqual(prompt.innerHTML, '');
});

test('CoverPageOnPostBack covers the window', () => {
    const window = page('<select id="s" onchange="CoverPageOnPostBack(this);"><option>a</option></select>');
    window.document.getElementById('s').dispatchEvent(new window.Event('change'));
    const cover = window.document.querySelector('.ActiveFieldCover');
    assert.strictEqual(cover.style.position, 'fixed');
    assert.strictEqual(cover.style.width, '100%');
    assert.strictEqual(cover.style.height, '100%');
});

test("The editor's script shows and hides settings by display type and data source, collapses sections and toggles multi-line boxes", async () => {
    const response = await fetch(new URL('Column.aspx', process.env.SITE_URL || 'http://127.0.0.1:8080/'));
    const { window } = new JSDOM(await response.text(), { runScripts: 'dangerously' });
    const shown = id => window.document.getElementById(id).style.display != 'none';
    const click = id => window.document.getElementById('ctl01_' + id).click();
    assert.deepStrictEqual([shown('ctlWebServiceURL_Div'), shown('ctlSQLQuery_Div'), shown('ctlTypeAhead_Div'), shown('ctlTextMask_Div')], [true, false, false, false]);
    click('ctlDisplayTextBox');
    assert.deepStrictEqual([shown('ctlWebServiceURL_Div'), shown('ctlXSLT_Div'), shown('ctlTypeAhead_Div'), shown('ctlTextMask_Div'), shown('ctlPostBack_Outer')], [false, false, true, true, false]);
    click('ctlDisplayDropDown');
    click('ctlDataSourceTypeSQL');
    assert.deepStrictEqual([shown('ctlWebServiceURL_Div'), shown('ctlSQLQuery_Div'), shown('ctlSQLConnectionString_Div')], [false, true, true]);
    window.ToggleSection('secDataSource');
    assert.strictEqual(shown('secDataSource_Content'), false);
    window.ToggleParsedField('ctlXSLT_Toggle', 'ctl01_ctlXSLT');
    assert.strictEqual(window.document.getElementById('ctl01_ctlXSLT').style.height, '200px');
});
