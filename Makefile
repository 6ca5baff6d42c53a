STUB := $(CURDIR)/stubs/bin

.PHONY: test example

$(STUB)/libole32.so: stubs/ole32.c
	mkdir -p $(STUB)
	gcc -shared -fPIC -Wall -O2 -o $@ $<

test: $(STUB)/libole32.so
	LD_LIBRARY_PATH=$(STUB) dotnet test tests/Interop.MemoryManagement.Tests

example: $(STUB)/libole32.so
	dotnet build examples/Scan/Scan.csproj
	LD_LIBRARY_PATH=$(STUB) mono examples/Scan/bin/Debug/net48/Scan.exe
