#!/bin/sh
# Stand-in for Windows: creates the registry keys that Windows always has and Mono's registry
# lacks, HKCU ...\Internet Settings\Connections and HKLM ...\CurrentVersion\Run. Mono keeps each
# key as a lower-case folder; an existing key is left as it is.
set -e
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/internet settings/connections"
mkdir -p "${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/windows/currentversion/run"
