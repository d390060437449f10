/// <summary>
/// PelbeTix chart window script: draws the grid's charts with Chart.js 2 and copies a chart's image for Save Chart.
/// </summary>
var PelbeTixCharts = {};

/// <summary>
/// Draw a chart of the given Filter.ChartType name on the canvas
/// </summary>
function ShowDataChart(type, canvasId, labels, datasets) {
    if (PelbeTixCharts[canvasId]) {
        PelbeTixCharts[canvasId].destroy();
    }
    var chartType = type == 'Polar_Area' ? 'polarArea' : type.toLowerCase();
    PelbeTixCharts[canvasId] = new Chart(document.getElementById(canvasId).getContext('2d'), {
        type: chartType,
        data: { labels: labels, datasets: datasets }
    });
}

/// <summary>
/// Put the canvas image into the hidden field as plain base64 PNG data, without its "data:" prefix
/// </summary>
function SetChartImage(hiddenFieldId, canvasId) {
    var imageData = document.getElementById(canvasId).toDataURL('image/png');
    document.getElementById(hiddenFieldId).value = imageData.substring(imageData.indexOf(',') + 1);
}
