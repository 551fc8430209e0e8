#!/bin/sh
# Runs the MonoGame content builder (dotnet-mgcb 3.8.3, a net8.0 tool) on this .NET 10 SDK,
# with Debian's ffmpeg and ffprobe under the names the tool looks for (mgcb-ffmpeg, mgcb-ffprobe).
here=$(cd "$(dirname "$0")" && pwd)
bin="$here/obj/ffmpeg"
mkdir -p "$bin"
ln -sf "$(command -v ffmpeg)" "$bin/mgcb-ffmpeg"
ln -sf "$(command -v ffprobe)" "$bin/mgcb-ffprobe"
export DOTNET_ROLL_FORWARD=Major PATH="$bin:$PATH"
cd "$here" && dotnet tool restore >/dev/null && exec dotnet mgcb "$@"
