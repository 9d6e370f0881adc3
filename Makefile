# Builds the program and the driver stand-in, runs the tests, starts the program.
DRIVER := stubs/bin/libFliteDeck.so
export LD_LIBRARY_PATH := $(CURDIR)/stubs/bin

build: $(DRIVER)
	dotnet build src

$(DRIVER): stubs/fd_driver.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -O2 -Wall -o $@ $<

test: $(DRIVER)
	xvfb-run -a dotnet test tests

run: build
	mono src/bin/Debug/net48/FD_Util.exe

.PHONY: build test run
