window.bfmap = window.bfmap || {};
