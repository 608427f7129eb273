/*
 * Injects JavaScript into the hosting web page to stop the page from scrolling on the mouse wheel
 * while the pointer is over the player.
 */
using UnityEngine;

public class FacebookCanvasUtilities {
   public static void InsertScrollLock(){
        // The script looks up the element with id unityPlayer and, if it is not there yet, retries
        // every 2000 milliseconds. Once the element is found, it attaches a wheel handler for both
        // the DOMMouseScroll and mousewheel events. The handler computes a scroll direction, calls
        // preventDefault and clears returnValue so the browser does not scroll. The script ends by
        // calling its own setup function, so evaluating it once is enough.
        string scroll_lock_script = "// Call this after your unityObject.embedUnity (...) command\r\n\r\n// Functions\r\n\r\n// Disable wheel function when mouse is over Unity div\r\n\r\nfunction disableBrowserWheelUnity () {\r\n\r\n    var myUnity = document.getElementById ( \'unityPlayer\' ); // Replace with the id of the div containing your player\r\n\r\n    if ( myUnity === undefined || myUnity === null ) {\r\n\r\n        // Come back later if embed not ready yet\r\n\r\n        setTimeout ( disableBrowserWheelUnity, 2000 );\r\n\r\n        return;\r\n\r\n    }\r\n\r\n    /* Gecko */\r\n\r\n    addHandler ( myUnity, \'DOMMouseScroll\', wheel );\r\n\r\n    /* Opera and IE? Not tested for IE */\r\n\r\n    addHandler ( myUnity, \'mousewheel\', wheel );\r\n\r\n}\r\n\r\n \r\n\r\n//function to add event handler\r\n\r\nfunction addHandler ( object, event, handler, useCapture ) {\r\n\r\n    if ( object.addEventListener ) {\r\n\r\n        object.addEventListener ( event, handler, useCapture ? useCapture : false );\r\n\r\n    } else if ( object.attachEvent ) {\r\n\r\n        object.attachEvent ( \'on\' + event, handler );\r\n\r\n    } else alert ( \'Add handler is not supported\' );\r\n\r\n}\r\n\r\n \r\n\r\n// Wheel event handler\r\n\r\nfunction wheel ( event ) {\r\n\r\n    var delta; // Scroll direction \r\n\r\n    // -1 - scroll down \r\n\r\n    // 1  - scroll up \r\n\r\n    event = event || window.event;\r\n\r\n    // Opera & IE works with property wheelDelta \r\n\r\n    if (event.wheelDelta) {\r\n\r\n        delta = event.wheelDelta / 120;\r\n\r\n        // In value of wheelDelta the same but with opposite sign \r\n\r\n        if ( window.opera ) delta = -delta;\r\n\r\n        // Gecko uses property detail \r\n\r\n    } else if ( event.detail ) {\r\n\r\n        delta = -event.detail / 3;\r\n\r\n    }\r\n\r\n    // Disables processing events\r\n\r\n    if ( event.preventDefault ) event.preventDefault ();\r\n\r\n    event.returnValue = false;\r\n\r\n    return delta;\r\n}\r\n\r\ndisableBrowserWheelUnity ();\r\n";
        fxLog.Debug("FacebookCanvasUtilities -> InsertScrollLock", "Injecting scroll lock");
        // The string runs in the containing web page through ExternalEval.
        Application.ExternalEval(scroll_lock_script);
    }
}
