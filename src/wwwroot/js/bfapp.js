window.bfapp = window.bfapp || {};
