#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono in Xvfb.
set -eu
cd "$(dirname "$0")/.."
dotnet build stubs/SqlServer -c Release -v q -nologo
dotnet build tests/Tests.csproj -c Release -v q -nologo
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
xvfb-run -a -s "-screen 0 640x480x24" mono "$runner" tests/bin/Release/net48/Tests.dll -parallel none 2>&1 | tee /tmp/jalromex-tests.log
rc=${PIPESTATUS[0]}
total=$(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' /tmp/jalromex-tests.log | tail -1)
set -- $total
echo "$(( $1 - $2 - $3 )) passed, $(( $2 + $3 )) failed"
exit $rc
