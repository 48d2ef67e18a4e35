// Gemeinsames Skript aller Seiten (ES5). Die Seiten reichen Eingaben über window.external an das
// Programm weiter; das Programm ruft die Funktionen hier über InvokeScript auf.

var info = {};

function byId(id) {
    return document.getElementById(id);
}

function setText(id, text) {
    var elem = byId(id);
    if (elem) {
        elem.innerHTML = '';
        elem.appendChild(document.createTextNode(text));
    }
}

// ---- auf jeder Seite ----

function initPageOnLoad() {
    var links = document.getElementsByTagName('a');
    for (var i = 0; i < links.length; i++) {
        if (links[i].getAttribute('data-title') === document.title) {
            links[i].className += ' active';
        }
    }
}

function updateInfoHint(text) {
    var elem = byId('INFOHINT');
    if (elem) {
        elem.innerHTML = '<a href="download.html"></a>';
        elem.firstChild.appendChild(document.createTextNode(text));
    }
}

function updateLicenseHint(text) {
    var elem = byId('LICENSEHINT');
    if (elem) {
        elem.innerHTML = '<a href="info.html"></a>';
        elem.firstChild.appendChild(document.createTextNode(text));
    }
}

function updateCSS(css) {
    if (!css) {
        return;
    }
    var link = document.createElement('link');
    link.rel = 'stylesheet';
    link.type = 'text/css';
    link.href = 'basics/' + css + '.css';
    document.getElementsByTagName('head')[0].appendChild(link);
}

function showDialog(innerHtml, position, height) {
    var dialog = byId('DIALOG');
    if (!dialog) {
        dialog = document.createElement('div');
        dialog.id = 'DIALOG';
        document.body.appendChild(dialog);
    }
    dialog.className = 'dialog' + (position === 'right' ? ' right' : '');
    dialog.style.width = (typeof position === 'number') ? position + 'px' : '';
    dialog.style.height = (typeof height === 'number') ? height + 'px' : '';
    dialog.innerHTML = '<div class="dialog-close" onclick="hideDialog()">&#215;</div><div class="dialog-content">' + innerHtml + '</div>';
    dialog.style.display = 'block';
}

function hideDialog() {
    var dialog = byId('DIALOG');
    if (dialog) {
        dialog.style.display = 'none';
    }
}

function fileLoadFailedLicense() {
    showDialog('<p>Das Verfahren konnte nicht geöffnet werden.</p>' +
        '<p>Es enthält mehr Einträge, als Ihre Lizenz erlaubt, oder Überweisungen, die Ihre Lizenz nicht umfasst.</p>' +
        '<p><a href="info.html">Zu den Lizenzen</a></p>');
}

function onCreatedOfflineInstaller(fileName) {
    showDialog('<p>Der Offline-Installer <b>' + fileName + '</b> wurde auf Ihrem Desktop gespeichert.</p>');
}

// ---- Verbindung zu den Servern ----

function postRequest(url, data, done) {
    var request = new XMLHttpRequest();
    request.onreadystatechange = function () {
        if (request.readyState === 4) {
            done(request.status, request.responseText);
        }
    };
    try {
        request.open('POST', url, true);
        request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        request.send(data);
    } catch (e) {
        done(0, '');
    }
}

function parseResponse(text) {
    try {
        return JSON.parse(text);
    } catch (e) {
        return {};
    }
}

// Antwort des Update-Servers: { "News": ..., "Version": ..., "License": ... }
function connect2UpdateServer(url, data) {
    postRequest(url, data, function (status, text) {
        if (status === 200) {
            var response = parseResponse(text);
            window.external.processServerResponse(response.News || '', response.Version || '', response.License || '');
        }
    });
}

// Antwort des Lizenzservers: { "Success": true|false, "Message": ... } und je nach Anfrage mehr
function connect2Server(url, data, mode) {
    postRequest(url, data, function (status, text) {
        var response = parseResponse(text);
        if (status !== 200 || !response.Success) {
            showDialog('<p>' + (response.Message || 'Der Server ist nicht erreichbar. Bitte versuchen Sie es später noch einmal.') + '</p>');
            return;
        }
        if (mode === 'login') {
            window.external.loginUser(text);
        } else if (mode === 'register' || mode === 'change') {
            window.external.updateUserData(formValue('Institution'), formValue('Title'), formValue('FirstName'), formValue('LastName'),
                formValue('Email'), formValue('Street'), formValue('PLZ'), formValue('City'));
        } else if (mode === 'changePW') {
            window.external.updateUserPassword(formValue('NewPassword'));
        }
        if (response.Message) {
            showDialog('<p>' + response.Message + '</p>');
        }
        window.external.initPage();
    });
}

function formValue(id) {
    var elem = byId(id);
    return elem ? elem.value : '';
}

function fillSelect(select, options, selected) {
    select.innerHTML = '';
    for (var i = 0; i < options.length; i++) {
        var option = document.createElement('option');
        option.value = options[i][0];
        option.appendChild(document.createTextNode(options[i][1]));
        option.selected = (options[i][0] === selected);
        select.appendChild(option);
    }
}

// ---- Auftraggeber ----

function initAuftraggeber(allowUeberweisung, transactionType, useOnlyGerman, checkUniqueMandat) {
    var types = [['LASTSCHRIFT_EINZUGSERMAECHTIGUNG', 'Lastschrift']];
    if (allowUeberweisung || transactionType !== 'LASTSCHRIFT_EINZUGSERMAECHTIGUNG') {
        types.push(['UEBERWEISUNG', 'Überweisung']);
    }
    fillSelect(byId('TransactionType'), types, transactionType);
    byId('UseOnlyGerman').checked = useOnlyGerman;
    byId('CheckUniqueMandat').checked = checkUniqueMandat;
    byId('CreditorIDField').style.display = (transactionType === 'LASTSCHRIFT_EINZUGSERMAECHTIGUNG') ? '' : 'none';
}

function showApplicantList() {
    var list = byId('APPLICANTLIST');
    var entries = JSON.parse(window.external.getDefaultApplicantList(byId('Name').value));
    list.innerHTML = '';
    for (var i = 0; i < entries.length; i++) {
        var p = document.createElement('p');
        p.innerHTML = '<a class="action"></a> <span class="icon delete" title="Aus der Liste entfernen"></span>';
        p.firstChild.appendChild(document.createTextNode(entries[i].applicant + ', ' + entries[i].iban));
        p.firstChild.onclick = (function (entry) {
            return function () { useApplicant(entry); };
        })(entries[i]);
        p.lastChild.onclick = (function (index) {
            return function () { window.external.removeDefaultApplicant(index); showApplicantList(); };
        })(entries[i].index);
        list.appendChild(p);
    }
}

function useApplicant(entry) {
    byId('Name').value = entry.applicant;
    byId('IBAN').value = entry.iban;
    byId('BIC').value = entry.bic;
    byId('CreditorID').value = entry.creditorID;
    byId('APPLICANTLIST').innerHTML = '';
    window.external.auftraggeberChanged();
}

// ---- Tabelle ----

var TABLE_HELP = {
    TABLE_E2E: 'Die Ende-zu-Ende-Identifikation wird unverändert an den Empfänger weitergegeben (bis 35 Zeichen). Ohne Angabe vergibt SEPAmacher eine Nummer.',
    TABLE_ZWECK: 'Der Verwendungszweck erscheint auf dem Kontoauszug (bis 140 Zeichen).',
    TABLE_MANDAT: 'Die Mandatsreferenz kennzeichnet das Lastschriftmandat eindeutig (bis 35 Zeichen, keine Leerzeichen).',
    TABLE_MANDATDATUM: 'Das Datum, an dem das Mandat erteilt wurde, z.B. 01.03.2013.',
    TABLE_ERSTLASTSCHRIFT: 'Das Datum der ersten Lastschrift zu diesem Mandat. Ohne Datum wird der Eintrag als Erstlastschrift eingezogen.',
    TABLE_LETZTLASTSCHRIFT: 'Das Datum der letzten Lastschrift zu diesem Mandat, falls das Mandat endet.'
};

function init(sourceName, recordMode, ausfuehrArt, version, batchBooking, transactionMode, ibanCountry, categoryPurpose) {
    if (byId('SEPARECORDTABLE')) {
        initSpeichern(sourceName, recordMode, ausfuehrArt, version, batchBooking, transactionMode, ibanCountry, categoryPurpose);
        return;
    }
    setText('SOURCENAME', sourceName ? 'Zuletzt eingelesen: ' + sourceName : 'Noch keine Tabelle eingelesen');
    byId('IGNOREWRONG').checked = (recordMode === 'ignorewrong');
}

function initTableHelpButtons() {
    var images = document.getElementsByTagName('img');
    for (var i = 0; i < images.length; i++) {
        if (images[i].className === 'btnTableHelp') {
            images[i].onclick = function () {
                showDialog('<p>' + TABLE_HELP[this.getAttribute('sepa_help_id')] + '</p>');
            };
        }
    }
}

function updateLastRowEventHandler() {
    initTableHelpButtons();
}

function showPrintPreview() {
    showDialog('<p>Die Druckvorschau wird erstellt ...</p>');
}

function showErrorHelp(div) {
    var text = div.parentNode.getAttribute('SEPA_TITLE') || div.parentNode.getAttribute('title');
    var help = byId('ERRORHELP');
    if (help && text) {
        help.innerHTML = '';
        help.appendChild(document.createTextNode(text));
        help.style.display = 'block';
    }
}

function hideErrorHelp() {
    var help = byId('ERRORHELP');
    if (help) {
        help.style.display = 'none';
    }
}

// Eine Zelle der Tabelle: das Eingabefeld wird beim Fokus bearbeitbar, onchange meldet den Wert.
function Item(field) {
    this.field = field;
    this.td = field.parentNode;
    this.index = parseInt(this.td.parentNode.id, 10);
    this.name = this.td.getAttribute('SEPA_NAME');
}

Item.prototype.edit = function () {
    this.field.removeAttribute('readOnly');
    this.field.className = 'enabled';
    this.field.setAttribute('data-original', this.field.value);
};

Item.prototype.save = function () {
    window.external.onRecordEdited(this.index, this.name, this.field.value);
};

Item.prototype.fillDownwards = function () {
    window.external.onFillTableDownwards(this.index, this.name, this.field.value);
};

Item.prototype.quit = function () {
    this.field.setAttribute('readOnly', 'readonly');
    this.field.className = 'disabled';
};

// Enter übernimmt, Escape verwirft, Strg+Enter übernimmt den Wert auch für alle folgenden Einträge
function editItemKeyDown(field, event) {
    event = event || window.event;
    if (event.keyCode === 13 && event.ctrlKey) {
        new Item(field).fillDownwards();
        field.setAttribute('data-original', field.value);
        field.blur();
        return false;
    }
    if (event.keyCode === 13 && field.tagName !== 'TEXTAREA') {
        field.blur();
        return false;
    }
    if (event.keyCode === 27) {
        field.value = field.getAttribute('data-original');
        field.blur();
        return false;
    }
    return true;
}

// ---- Speichern ----

function initSpeichern(creditorValid, transactionType, ausfuehrArt, version, batchBooking, transactionMode, ibanCountry, categoryPurpose) {
    var lastschrift = (transactionType === 'Lastschrift');
    byId('CREDITORINVALID').style.display = creditorValid ? 'none' : 'block';
    setText('TRANSACTIONTYPE', transactionType);

    var arten = [['Erstlastschrift', 'Erstlastschrift'], ['Folgelastschrift', 'Folgelastschrift'],
        ['Einmallastschrift', 'Einmallastschrift'], ['Letztlastschrift', 'Letztlastschrift']];
    if (info.allowAutomaticLastschrift) {
        arten.push(['Automatik', 'Automatik (Erst-, Folge- und Letztlastschriften)']);
    }
    fillSelect(byId('AUSFUEHRART'), arten, ausfuehrArt);
    byId('AUSFUEHRARTFIELD').style.display = lastschrift ? '' : 'none';

    var versions = [['3.0', 'SEPA 3.0'], ['2.7', 'SEPA 2.7'], ['2.6', 'SEPA 2.6']];
    if (lastschrift) {
        versions.push(['RB 6.0', 'RB 6.0']);
    }
    fillSelect(byId('SEPAFILEVERSION'), versions, version);
    fillSelect(byId('BATCHBOOKING'), [['true', 'Sammelbuchung'], ['false', 'Einzelbuchungen']], batchBooking);

    var modes = lastschrift ?
        [['normal', 'Normal (CORE)'], ['fast', 'Eilverfahren (COR1)'], ['business', 'Firmenlastschrift (B2B)']] :
        [['normal', 'Normal'], ['fast', 'Eilüberweisung']];
    if (!lastschrift && info.allowInstructionPriority) {
        modes.push(['instrprty', 'Hohe Priorität']);
    }
    fillSelect(byId('TRANSACTIONMODE'), modes, transactionMode);
    byId('TRANSACTIONMODEFIELD').style.display = info.allowTransactionMode ? '' : 'none';

    fillSelect(byId('CTGYPURP'), [['', 'keine Angabe'], ['SALA', 'Gehalt (SALA)'], ['PENS', 'Rente (PENS)'],
        ['SUPP', 'Lieferantenzahlung (SUPP)'], ['TAXS', 'Steuern (TAXS)']], categoryPurpose);
    byId('CTGYPURPFIELD').style.display = lastschrift ? 'none' : '';
    setText('IBANCOUNTRY', ibanCountry);
}

function showRecord(html) {
    byId('SEPARECORD').innerHTML = html;
}

// ---- Info ----

function initInfo() {
    setText('INFO_LICENSE', info.License);
    setText('INFO_VERSION', info.InstalledVersion);
    setText('INFO_SERVERVERSION', info.Connected ? (info.ServerVersion || 'aktuell') : 'keine Verbindung zum Server');
    byId('INFO_DESCRIPTION').innerHTML = info.LicenseDescription;
    byId('LOGIN').style.display = info.LoggedIn ? 'none' : 'block';
    byId('LOGGEDIN').style.display = info.LoggedIn ? 'block' : 'none';
    var fields = ['Institution', 'Title', 'FirstName', 'LastName', 'Email', 'Street', 'PLZ', 'City'];
    for (var i = 0; i < fields.length; i++) {
        byId(fields[i]).value = info[fields[i]] || '';
    }
    var licenses = [];
    for (var j = 0; info.Licenses && j < info.Licenses.length; j++) {
        licenses.push([String(info.Licenses[j].ID), String(info.Licenses[j].Name)]);
    }
    fillSelect(byId('LICENSES'), licenses, '');
}

// ---- Download ----

function initPage(news) {
    byId('NEWS').innerHTML = news || '<p>Keine aktuellen Informationen</p>';
    setText('INSTALLEDVERSION', info.InstalledVersion);
    byId('DOWNLOAD').style.display = info.ServerVersion ? 'block' : 'none';
    setText('SERVERVERSION', info.ServerVersion);
}

function showDownloadProgress(version) {
    byId('PROGRESS').style.display = 'block';
    setText('PROGRESSTEXT', 'Version ' + version + ' wird heruntergeladen: 0 %');
}

function updateDownloadProgress(percent) {
    setText('PROGRESSTEXT', 'Download: ' + percent + ' %');
}

function showInstallationSuccessfull() {
    setText('PROGRESSTEXT', 'Die neue Version wurde heruntergeladen und wird beim nächsten Start installiert.');
}

function showCancelInstallation() {
    setText('PROGRESSTEXT', 'Der Download wurde abgebrochen.');
}
