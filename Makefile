# Builds the program, the stand-ins in stubs/ and the tests, then runs the tests under the
# stand-ins, as README.md starts the program.
STUBS := $(CURDIR)/stubs/bin

test: $(STUBS)/libwinspool.drv.so $(STUBS)/libsetupapi.so
	MONO_IOMAP=all MONO_PATH=$(STUBS) LD_LIBRARY_PATH=$(STUBS) dotnet test tests/CleanupCS.Tests

$(STUBS)/libwinspool.drv.so $(STUBS)/libsetupapi.so: stubs/winspool.c
	mkdir -p $(STUBS)
	gcc -shared -fPIC -Wall -o $@ stubs/winspool.c

.PHONY: test
