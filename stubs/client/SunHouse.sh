#!/bin/sh
# Stand-in for the client program that the update launcher starts: it only shows that it was started.
echo "client started in $(pwd)" | tee -a client-started.txt
