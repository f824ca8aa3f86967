#!/usr/bin/env bash
# Builds every part: the library, the page's code into ForgotPassword/bin, the stand-ins and the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PasswordPolicy.slnx -nologo -v quiet
