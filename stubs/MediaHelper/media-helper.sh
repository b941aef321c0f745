#!/bin/sh
# Stand-in for the media helper, the separate program that the overlay starts from
# StreamingAssets/Modules/Media Manager/ with the WebSocket API port as its argument. It does none of
# the helper's work: it runs until its standard input, which the overlay holds, closes at the stop.
exec cat > /dev/null
