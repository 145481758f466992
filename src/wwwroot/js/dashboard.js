// The dashboard: loads every widget the user may see, draws ApexCharts widgets, lets the settings
// list show or hide widgets, and applies live updates from the dashboard hub.
const peachCharts = {};

function peachDashboard(listUrl, batchUrl, hubUrl) {
    $('#kpiList').load(listUrl, function () {
        const ids = $('#kpiList [data-kpi-id]').map((i, el) => el.dataset.kpiId).get();
        if (ids.length === 0) {
            $('#noWidgets').removeClass('d-none');
            return;
        }
        $.ajax({
            url: batchUrl + location.search, type: 'POST', contentType: 'application/json',
            data: JSON.stringify(ids.map(id => ({ id: id, query: {} })))
        }).done(views => ids.filter(id => id in views).forEach(id => {
            const widget = $('<div class="col-lg-6 mb-4 kpi-widget">').attr('data-kpi-id', id).html(views[id]).appendTo('#widgets');
            // A chart's id is "chart--" and the widget's type name, which DashboardPush addresses.
            widget.find('.apexchart').each(function () {
                this.id = 'chart--' + id.split('--')[0].replaceAll('_', '.');
                peachCharts[this.id] = new ApexCharts(this, JSON.parse(this.dataset.options));
                peachCharts[this.id].render();
            });
        }));
    }).on('change', 'input[data-kpi-id]', function () {
        $(`.kpi-widget[data-kpi-id="${this.dataset.kpiId}"]`).toggle(this.checked);
    });

    const hub = new signalR.HubConnectionBuilder().withUrl(hubUrl).withAutomaticReconnect().build();
    hub.on('updateApexChart', update => peachCharts[update.id]?.updateSeries(update.series));
    hub.on('kpidynamicUpdate', values => values.forEach(v => $(`[data-kpi-key="${v.key}"]`).text(v.value)));
    hub.start();
}
