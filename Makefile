# Builds the program, runs the tests, starts the program.
build:
	dotnet build src

test:
	xvfb-run -a dotnet test tests

run: build
	mono src/bin/Debug/net48/FD_Util.exe

.PHONY: build test run
