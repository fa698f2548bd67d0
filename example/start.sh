#!/bin/bash
# Starts the SQL Server stand-in on the schema and the example data, runs the example with the
# arguments given (see Program.cs), then stops the stand-in.
set -e
cd "$(dirname "$0")/.."
dotnet build DraroRel.slnx -v q -nologo > /dev/null
mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe 14330 "${TMPDIR:-/tmp}/draro-example.db" src/Schema.sql example/ExampleData.sql &
SERVER=$!
trap 'kill $SERVER' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/14330) 2> /dev/null && break; sleep 0.2; done
if [ -n "$DISPLAY" ]; then
    mono example/bin/Debug/net48/DraroRel.Example.exe "$@"
else
    xvfb-run -a mono example/bin/Debug/net48/DraroRel.Example.exe "$@"
fi
