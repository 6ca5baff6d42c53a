.PHONY: test example

test:
	dotnet build src/Interop.MemoryManagement.csproj
