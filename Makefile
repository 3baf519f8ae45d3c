STUB = stubs/ftd2xx/FTD2XX.DLL

.PHONY: test run

$(STUB): stubs/ftd2xx/ftd2xx.c
	gcc -shared -fPIC -o $@ $<

test: $(STUB)
	dotnet build XPress.sln
	dotnet test XPress.sln --no-build

run: $(STUB)
	dotnet build XPressWin/XPressWin.csproj
	LD_LIBRARY_PATH=$(CURDIR)/stubs/ftd2xx mono XPressWin/bin/Debug/net48/XPressWin.exe
