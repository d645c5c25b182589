// Registered in every page as the "Chromium.Framework" extension: the namespace the page's helpers hang on.
var Chromium = Chromium || {};
