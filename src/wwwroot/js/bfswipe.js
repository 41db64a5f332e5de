window.bfswipe = window.bfswipe || {};
