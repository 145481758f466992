// A server-side DataTables grid: the grid posts its search, order and page to url (JqdtParams).
function peachGrid(selector, url, columns) {
    return new DataTable(selector, {
        serverSide: true,
        processing: true,
        ajax: { url: url, type: 'POST' },
        columns: columns
    });
}

// Shows a dismissible Bootstrap alert in the page's #alertContainer, else at the top of the page.
function showAlert(message, type) {
    var alert = $('<div class="alert alert-dismissible fade show" role="alert"><button type="button" class="btn-close" data-bs-dismiss="alert"></button></div>')
        .addClass('alert-' + type).prepend(document.createTextNode(message));
    ($('#alertContainer').length ? $('#alertContainer') : $('main')).prepend(alert);
}
