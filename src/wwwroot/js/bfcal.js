window.bfcal = window.bfcal || {};
