#!/usr/bin/env bash
# Placeholder until issue 9: runs the command as it is.
exec "$@"
