// A server-side DataTables grid: the grid posts its search, order and page to url (JqdtParams).
function peachGrid(selector, url, columns) {
    return new DataTable(selector, {
        serverSide: true,
        processing: true,
        ajax: { url: url, type: 'POST' },
        columns: columns
    });
}
