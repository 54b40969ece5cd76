#!/bin/sh
# Stand-in for Windows: creates the registry key that Windows always has and Mono's registry
# lacks, HKCU ...\Internet Settings\Connections. Mono keeps each key as a lower-case folder; an
# existing key is left as it is.
set -e
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/internet settings/connections"
